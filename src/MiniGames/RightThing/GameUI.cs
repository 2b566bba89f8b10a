/*
 * Drives the choice cards for a stage. Init places a background instance under the background
 * parent and gives each card one choice. Chosen merges all card clicks into one stream, and the
 * other methods highlight or show every card together.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MiniGames.RightThing
{
	public class GameUI : MonoBehaviour
	{
		[SerializeField]
		private Transform _background;

		[SerializeField]
		private GameCardUI[] _buttons;

		/// <summary>
		/// Built anew on each access from the current buttons.
		/// </summary>
		public IObservable<Choice> Chosen => Observable.Merge(_buttons.Select(x => x.Clicked));

		public void Init(GameObject backgroundPrefab, params Choice[] choices)
		{
			GameObject background = Object.Instantiate(backgroundPrefab);
			background.transform.SetParent(_background, worldPositionStays: false);
			// Card and choice counts must match. On a mismatch the error is logged and no card is
			// updated, but the background has already been added.
			if (_buttons.Length != choices.Length)
			{
				Debug.LogErrorFormat("Not correct amount of choices: {0} have buttons:{1}", choices.Length, _buttons.Length);
				return;
			}
			for (int i = 0; i < choices.Length; i++)
			{
				_buttons[i].Init(choices[i]);
			}
		}

		public void HightlightCorrect()
		{
			foreach (GameCardUI gameCardUI in _buttons)
			{
				gameCardUI.HightLight();
			}
		}

		public void ShowGamePlayButtons(bool state)
		{
			foreach (GameCardUI gameCardUI in _buttons)
			{
				gameCardUI.gameObject.SetActive(state);
			}
		}
	}
}
