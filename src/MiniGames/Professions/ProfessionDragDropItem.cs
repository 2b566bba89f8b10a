/*
 * Draggable item in the professions mini game. Init reuses the object for a new item name and puts
 * it back at the home position captured in Awake. On release, the first professional whose area
 * holds the icon is offered the item through the game. If accepted, that professional animates the
 * item into a slot; otherwise the item slides home. ForceDragToProfessional does the same for a
 * hint, releasing a held item first.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using System.Linq;

namespace MiniGames.Professions
{
	public class ProfessionDragDropItem : UIDragDropItemWithPause
	{
		/// <summary>
		/// The sprite name is the item's identity for professionals and the game.
		/// </summary>
		[SerializeField] private UISprite _itemIcon;
		public ProfessionsGame game;

		public string SpriteName
		{
			get { return _itemIcon.spriteName; }
		}

		private Vector3 _startPosition;

		protected override void Awake()
		{
			base.Awake();
			_startPosition = transform.localPosition;
		}

		public void Init(string itemName)
		{
			gameObject.SetActive(true);
			_itemIcon.enabled = true;
			_itemIcon.spriteName = itemName;
			_itemIcon.MakePixelPerfect();
			transform.localPosition = _startPosition;
			gameObject.SetActive(true);
		}

		protected override void OnDragDropStart()
		{
			// Stops a slide home that is still running, so the tween does not fight the drag.
			transform.DOKill();
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONS_SELECT_ITEM);
			base.OnDragDropStart();
		}

		/// <summary>
		/// Hint path: an item the player is holding is first dropped back home; then it flies to the
		/// professional.
		/// </summary>
		public IObservable<Unit> ForceDragToProfessional(Professional proffesional)
		{
			// The game call runs when Concat subscribes to this first part, before MoveItem
			// subscribes. MoveItem's First throws unless the professional's items already contain
			// SpriteName.
			var doOnSubscribe = Observable.Empty<Unit>().DoOnSubscribe(() => game.MoveItemToProfessional(proffesional, SpriteName));
			
			if (IsDragging)
			{
				return Observable.Concat(doOnSubscribe, Observable.Empty<Unit>().DoOnCompleted(() =>
				                                                                               {
					                                                                               base.OnDragDropRelease(null);
					                                                                               // Reparents to the drag's original parent and home
					                                                                               // position before the fly-in starts.
					                                                                               transform.parent = mParent;
					                                                                               transform.localPosition = _startPosition;
				                                                                               }), proffesional.MoveItem(this, 0.35f));
			}

			return Observable.Concat(doOnSubscribe, proffesional.MoveItem(this, 0.35f));
		}

		protected override void OnDragDropRelease(GameObject surface)
		{
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONS_MOVE_ITEM);
			// Professionals are tested in list order, and the first hit wins.
			var prof = game.professionals.FirstOrDefault(x => x.IsCollideWith(_itemIcon));
			var isSuccessDragItem = false;

			if (prof)
			{
				isSuccessDragItem = game.MoveItemToProfessional(prof, SpriteName);
			}

			base.OnDragDropRelease(surface);

			transform.parent = mParent;

			if (!isSuccessDragItem)
			{
				// Independent update keeps the slide running even at a time scale of zero.
				transform.DOLocalMove(_startPosition, 0.35f).SetEase(Ease.InOutSine).SetUpdate(isIndependentUpdate:true);
			}
			else
			{
				game.CorrectMoveAnimation(prof, SpriteName);
				// AddTo(gameObject) disposes the move when this item is destroyed.
				prof.MoveItem(this, 0.35f).Subscribe().AddTo(gameObject);
			}
		}
	}
}
