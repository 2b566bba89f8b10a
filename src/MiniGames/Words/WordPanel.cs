/*
 * Lays out the answer slots for a word and tests where a dragged letter was dropped. Init gives
 * each letter of the word, in order, the slot at the same index, parents the letter under it,
 * hides the unused slots and clears the cached hit radius. Both hit tests compute that radius on
 * first use after Init, from the first two slots. At least two slots must exist, and the layout
 * must be final before the first test.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MiniGames.Words
{
	public class WordPanel : UIBehaviour
	{
		public List<LetterPlace> Places;
		
		private float _radius = -1f;

		public void Init(Word word)
		{
			foreach (var letterPlace in Places)
			{
				letterPlace.Clear();
			}

			for (int i = 0; i < word.Letters.Count; i++)
			{
				var letter = word.Letters[i];
				// ElementAtOrDefault yields null when the word has more letters than there are
				// slots, so the loop stops and the remaining letters are never parented.
				var place = Places.ElementAtOrDefault(i);
				if (!place)
				{
					Debug.LogErrorFormat("No target place for letter at {0}", i);
					break;
				}
				place.Init(word);
				place.Show();
				place.TargetLetter = letter.Character;
				letter.transform.SetParent(place.transform, false);
			}
			
			var aspectRatioFitter = gameObject.gameObject.GetOrAddComponent<AspectRatioFitter>();
			aspectRatioFitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
			// The ratio tracks the letter count: 5 letters give 5.1.
			aspectRatioFitter.aspectRatio = word.Letters.Count + 0.1f;

			for (int i = word.Letters.Count; i < Places.Count; i++)
			{
				Places[i].Hide();
			}

			// Clearing the radius makes the next hit test measure it again from the new slot
			// positions.
			_radius = -1f;
		}

		private void OnDrawGizmos()
		{
			foreach (var place in Places.Where(x => x.gameObject.activeSelf))
			{
				Gizmos.DrawWireSphere(place.transform.position, _radius);
			}
		}

		public bool IsInsideCorrectLetter(Letter letter, out LetterPlace letterPlace)
		{
			if (_radius < 0)
			{
				// The radius is half the distance between the first two slot centres. If they are
				// 100 apart, the radius is 50.
				_radius = (Places.First().Transform.position - Places.Skip(1).First().Transform.position).magnitude / 2;
			}

			float minDistance = float.MaxValue;
			letterPlace = null;
			foreach (var place in Places.Where(x => x.gameObject.activeSelf))
			{
				// Only slots that expect this character compete. When a character repeats, the
				// nearest such slot wins.
				if (place.TargetLetter != letter.Character)
				{
					continue;
				}
				
				float distance = (place.Transform.position - letter.Position).magnitude;
				if (distance < minDistance)
				{
					minDistance = distance;
					letterPlace = place;
				}
			}

			if (letterPlace == null)
			{
				return false;
			}

			// Even a matching slot fails if the letter is not within the radius of it.
			return minDistance < _radius;
		}
		
		public bool IsInsidePlace(Letter letter)
		{
			if (_radius < 0)
			{
				_radius = (Places.First().Transform.position - Places.Skip(1).First().Transform.position).magnitude / 2;
			}

			// Any shown slot counts, whatever its letter, so a drop on a wrong slot is caught.
			var minDistance = Places
				.Where(x => x.gameObject.activeSelf)
				.Select(place => (place.Transform.position - letter.Position).magnitude)
				.Min();

			// Min throws on an empty sequence, so at least one slot must be shown.
			return minDistance < _radius;
		}
	}
}
