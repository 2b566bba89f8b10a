/*
 * Runs one draggable item in the scrolling tray of the profession-help mini game. Init fits the
 * sprite inside maxSpriteSize and reshapes the box collider. On release the item is tested against
 * each empty slot of the game's Level that has its sprite name. A hit swaps that slot for its
 * filled twin, reports ItemPlacedCorrect and destroys the item. A miss restores the tray scale; if
 * the drop was above the tray's top border, the item is tweened back down before ItemPlacedWrong
 * is reported. MoveToDestination flies the item onto its filled slot and then runs the same
 * release path.
 */
using System;
using UniRx;
using UnityEngine;
using System.Linq;
using DG.Tweening;

namespace MiniGames.ProfessionalHelp
{
	public class ProfessionalHelpDragDropItem : UIDragDropItemWithPause
	{
		public UISprite mTexture;
		public UISprite scrollTopBorder;
		public UIGrid grid;
	
		private ProfessionalHelpGame _game;
		/// <summary>
		/// Scale left by the fit in Init. OnDragDropStart sets the scale to one while dragging, so
		/// a missed drop restores this value.
		/// </summary>
		private Vector3 startScale;
		private BoxCollider2D boxCollider;
		private Vector2 maxSpriteSize;
	
		public void Init(ProfessionalHelpGame game, string spriteName, Vector2 maxSize, bool tutorial = false)
		{
			name = spriteName;
			_game = game;
			maxSpriteSize = maxSize;
			mTexture.spriteName = spriteName;
			mTexture.autoResizeBoxCollider = true;
			mTexture.MakePixelPerfect();
			// The fit factor is the smaller of the two axis ratios. A 400×100 sprite in a 200×200
			// box gives min(0.5, 2) = 0.5, so it is halved. A factor of 1 or more leaves the pixel
			// size, so sprites are never enlarged.
			float k = Mathf.Min(maxSize.x / mTexture.localSize.x, maxSize.y / mTexture.localSize.y);
			if (k < 1f)
			{
				mTexture.cachedTransform.localScale = new Vector3(k, k);
			}
			startScale = mTexture.cachedTransform.localScale;
			boxCollider = GetComponent<BoxCollider2D>();
			// UpdatedScale reads boxCollider, so it has to run after GetComponent.
			UpdatedScale();
			interactable = !tutorial;
		}
		
		public IObservable<Unit> MoveToDestination(float time)
		{
			// Nothing moves until this is subscribed. When the tween ends, EndMoveToDestination
			// runs the normal release, so the item is judged by overlap like a hand drop.
			// Disposing kills the tween with completion, which snaps the item to the destination.
			return Observable.DoOnCompleted(Observable.Create<Unit>(observable =>
			                                                        {
                OnDragDropStart();
			    // First throws if no filled slot carries this sprite name.
			    var icon = _game.Level.filledItems.First(x => x.spriteName == mTexture.spriteName);
                mTexture.pivot = UIWidget.Pivot.Center;
                Camera gameCamera = icon.root.GetComponentInChildren<Camera>();
                // The slot is rendered by another camera, so its position goes through viewport
                // coordinates into the UI camera's world space.
                Vector3 destination = gameCamera.WorldToViewportPoint(icon.transform.position);
                var uiCamera=NGUITools.FindInParents<Camera>(gameObject);
                destination = uiCamera.ViewportToWorldPoint(destination);
                var tweener = transform.DOMove(destination, time).OnComplete(observable.OnCompleted);
                return Disposable.Create(() => tweener.Kill(true));
            }), EndMoveToDestination);
        }

        void EndMoveToDestination()
        {
			OnDragDropRelease(null);
		}

		protected override void OnDragDropStart()
		{
			base.OnDragDropStart();
            _game.scrollView.ResetPosition();
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONAL_HELP_TAKE_ITEM);
			_game.PauseHintTimer(true);
			mTexture.autoResizeBoxCollider = true;
			mTexture.cachedTransform.localScale = Vector3.one;
		}

		protected override void OnDragDropRelease(GameObject surface)
		{
			_game.PauseHintTimer(false);
			AudioManager.PlaySound(AudioManager.eSound.PROFESSIONAL_HELP_PUT_ITEM);

			bool isMoving = false;

			foreach (var emptyItem in _game.Level.emptyItems)
			{
                var isCollede = IsCollideWith(emptyItem);
                if (emptyItem.spriteName == mTexture.spriteName && isCollede)
				{
                    isMoving = true;
                    emptyItem.gameObject.SetActive(false);
                    // emptyItems and filledItems are parallel lists, so the filled slot at the
                    // same index replaces the empty one.
                    _game.Level.filledItems[_game.Level.emptyItems.IndexOf(emptyItem)].gameObject.SetActive(true);
					break;
				}
			}

			if (isMoving)
			{
				_game.ItemPlacedCorrect(this);
				NGUITools.Destroy(gameObject);
			}
			else
			{
				mTexture.cachedTransform.localScale = startScale;
				UpdatedScale();
				// A screen y above the border's y means the item was dropped outside the tray.
				if (UICamera.mainCamera.WorldToScreenPoint(scrollTopBorder.cachedTransform.position).y < UICamera.mainCamera.WorldToScreenPoint(mTrans.position).y)
				{
					boxCollider.enabled = false;
					// The target is the border's local y plus its parent's local y, minus half the
					// maximum height. This puts the item's centre half a box below the border.
					transform.DOLocalMoveY(scrollTopBorder.cachedTransform.localPosition.y + scrollTopBorder.cachedTransform.parent.localPosition.y - maxSpriteSize.y / 2, 0.35f)
						.SetEase(Ease.InOutSine)
						.OnComplete(() => MoveToScrollComplete(surface));

					AudioManager.PlaySound(AudioManager.eSound.PROFESSIONAL_HELP_WRONG);
				}
				else
				{
					base.OnDragDropRelease(surface);
				}
			}
		}

		void MoveToScrollComplete(GameObject surface)
		{
			boxCollider.enabled = true;
			// The base release and the mistake report wait until the return tween has ended.
			base.OnDragDropRelease(surface);
			_game.ItemPlacedWrong(this);
		}

		void UpdatedScale()
		{
			mTexture.autoResizeBoxCollider = false;
			// Width is the sprite's local width plus cellWidth divided by the sprite scale, and
			// height is maxSpriteSize.y divided by that scale. With scale 0.5, width 400,
			// cellWidth 20 and max height 200, the collider is 440 by 400.
			boxCollider.size = new Vector2(mTexture.localSize.x + grid.cellWidth / mTexture.cachedTransform.localScale.x, maxSpriteSize.y / mTexture.cachedTransform.localScale.y);
		}

		public bool IsCollideWith(UISprite texture)
		{
			// Both widgets are measured relative to the same root transform, so the bounds compare
			// in one space and any overlap counts as a collision.
			var myBounds = NGUIMath.CalculateRelativeWidgetBounds(mTexture.root.transform, texture.cachedTransform);
			var textureBounds = NGUIMath.CalculateRelativeWidgetBounds(mTexture.root.transform, mTexture.cachedTransform);

			return myBounds.Intersects(textureBounds);
		}
	}
}
