/*
 * One professional figure in the professions game, holding a row of item slots. Init runs per
 * round: it shows the matching profession icon, resets the first numItems slots to the empty-slot
 * sprite and hides the rest. items lists accepted sprite names in order. An item's index in that
 * list picks the slot MoveItem animates into, so slot k shows the (k+1)th accepted item.
 * IsCollideWith is a fixed box test around the back sprite.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using DG.Tweening;

namespace MiniGames.Professions
{
	public class Professional : MonoBehaviour
	{
		public List<UISprite> itemIcons;
		
		[HideInInspector]
		public List<string> items;
		
		public UISprite back;

		public UISprite[] profIcons;
		private List<Bounds> backItemIconBounds;
		/// <summary>
		/// The default slot sprite is read only on the first Init. Later slots may carry item
		/// sprites set by MoveItem.
		/// </summary>
		private bool allreadyInited;
		private string defaultItemIconSpriteName;
		public string professionName { get; private set; }

		public void Init(int numItems, string profName)
		{
			if (!allreadyInited)
			{
				allreadyInited = true;
				defaultItemIconSpriteName = itemIcons[0].spriteName;
			}
			
			items = new List<string>();
			professionName = profName;
			foreach (var profIcon in profIcons)
			{
				// Only icons whose sprite name equals profName are shown; if none matches, all are
				// hidden.
				profIcon.gameObject.SetActive(profIcon.spriteName == profName);
			}

			// numItems must not exceed itemIcons.Count.
			for (int i = 0; i < numItems; i++)
			{
				itemIcons[i].transform.parent.gameObject.SetActive(true);
				itemIcons[i].transform.localScale = Vector3.one;
				itemIcons[i].spriteName = defaultItemIconSpriteName;
				itemIcons[i].MakePixelPerfect();
			}
			
			backItemIconBounds = new List<Bounds>();
			for (int i = 0; i < numItems; i++)
			{
				var sprite = itemIcons[i].transform.parent.GetComponent<UISprite>();
				backItemIconBounds.Add(NGUIMath.CalculateRelativeWidgetBounds(back.root.transform, sprite.transform));
			}

			for (int i = numItems; i < itemIcons.Count; i++)
			{
				itemIcons[i].transform.parent.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// The item's centre must lie within 0.4 world units horizontally and 0.6 vertically of the
		/// back's centre. An offset of (0.3, 0.7) fails on y.
		/// </summary>
		public bool IsCollideWith(UISprite sprite)
		{
			var result = true;
			var offsetX = 0.4f;
			var offsetY = 0.6f;

			Vector2 itemPosition = sprite.transform.position;
			Vector2 backPosition = back.transform.position;

			if (Mathf.Abs(itemPosition.x - backPosition.x) > offsetX)
			{
				result = false;
			}

			if (Mathf.Abs(itemPosition.y - backPosition.y) > offsetY)
			{
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Only records the name. The order of these calls fixes which slot each item gets.
		/// </summary>
		public void AddItem(ProfessionDragDropItem proDragDropItem, float time = 0.35f)
		{			
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONS_CORRECT);
			items.Add(proDragDropItem.SpriteName);
		}

		public IObservable<Unit> MoveItem(ProfessionDragDropItem proDragDropItem, float time = 0.35f)
		{
			return Observable.Create<Unit>(observable =>
			                               {
				                               // With a name listed twice, IndexOf returns the
				                               // first index. For items ["a", "b", "a"], "a" always
				                               // maps to slot 0.
				                               var result = items.First(x => x == proDragDropItem.SpriteName);
				                               var itemIndex = items.IndexOf(result);
				                               var itemImage = itemIcons[itemIndex];
				                               var startPosition = proDragDropItem.transform.position;
				                               var finalPosition = itemImage.transform.position;
				                               itemImage.spriteName = proDragDropItem.SpriteName;
				                               itemImage.MakePixelPerfect();
				                               // The slot icon jumps to where the dragged item is,
				                               // then flies back to its own spot while scaling to
				                               // half.
				                               itemImage.transform.position = startPosition;
				                               // Raising the depth draws the moving icon above its
				                               // neighbours. The increments build up over repeated
				                               // moves.
				                               itemImage.depth++;

				                               var sequence = DOTween.Sequence();
				                               sequence.Join(itemImage.transform.DOMove(finalPosition, time).SetEase(Ease.InOutSine).SetUpdate(isIndependentUpdate: true));
				                               sequence.Join(itemImage.transform.DOScale(Vector3.one / 2f, time).SetEase(Ease.InOutSine).SetUpdate(isIndependentUpdate:true));
				                               sequence.OnComplete(() =>
				                                                   {
										                                   proDragDropItem.transform.position = startPosition;
					                                                       observable.OnCompleted();
				                                                   }).OnStart(() => proDragDropItem.gameObject.SetActive(false));
				                               
				                               sequence.Play();
				                               // Disposing kills the sequence without completing
				                               // it, so OnCompleted is not sent.
				                               return Disposable.Create(() => sequence.Kill());
			                               });
		}
	}
}
