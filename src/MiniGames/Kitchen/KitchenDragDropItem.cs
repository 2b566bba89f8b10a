/*
 * Draggable NGUI icon for one kitchen item. While it moves, the collider under it that carries a
 * DragArea sets the hero's emotion as a preview. On release, the item is offered to KitchenGame as
 * trash or as food. If it is refused or dropped elsewhere, it tweens back to its table anchor
 * before the base drag-drop release runs. Presses are ignored while the game is not alive.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;

namespace MiniGames.Kitchen
{
    public class KitchenDragDropItem : UIDragDropItemWithPause
    {
        public UISprite icon;
        public int AnchorNumber;
        [SerializeField] private List<Transform> transformDropAreas;
        private KitchenGame _game;

        public KitchenUITable Table;

        [UsedImplicitly]
        public KitchenItem Item
        {
            get { return _item; }
            set
            {
                _item = value;
                // Setting Item copies the item's sprite to the icon and renames this GameObject
                // after it; the item needs a UISprite.
                icon.GetComponent<UISprite>().spriteName = _item.transform.GetComponent<UISprite>().spriteName;
                name = _item.transform.GetComponent<UISprite>().spriteName;
            }
        }

        private KitchenGame Game
        {
            // Looked up once in the scene on first use, then cached.
            get { return _game ?? (_game = FindObjectOfType<KitchenGame>()); }
        }

        private KitchenItem _item;

        protected override void OnPress(bool isPressed)
        {
            // Returning before base.OnPress keeps NGUI from starting a drag while a quest is read
            // or a window is open.
            if (!Game.IsAlive)
                return;
                
            if (isPressed)
            {
                Game.OnItemPress(this);
            }

            base.OnPress(isPressed);
        }

        protected override void StartDragging()
        {
            Game.DraggingItem = this;
            Game.PlayInteractiveSoundByName("Kitchen_move_item");
            // Kills any running DOTween move on this transform, such as the return-to-anchor
            // tween, so it does not fight the drag.
            mTrans.DOKill();
            base.StartDragging();
        }

        protected override void OnDragDropStart()
        {
            if (mDragScrollView != null)
                mDragScrollView.enabled = false;

            // Disable the collider so that it doesn't intercept events
            if (mButton != null)
                mButton.isEnabled = false;
            else if (mCollider != null)
                mCollider.enabled = false;
            else if (mCollider2D != null)
                mCollider2D.enabled = false;

            mParent = mTrans.parent;
            mRoot = NGUITools.FindInParents<UIRoot>(mParent);
            mGrid = NGUITools.FindInParents<UIGrid>(mParent);
            mTable = NGUITools.FindInParents<UITable>(mParent);

            // Reparenting under the drag root lifts the icon out of its table while dragged; z is
            // zeroed to keep it on the UI plane.
            if (UIDragDropRoot.root != null)
                mTrans.parent = UIDragDropRoot.root;
            Vector3 pos = mTrans.localPosition;
            pos.z = 0f;
            mTrans.localPosition = pos;

            var twPos = GetComponent<TweenPosition>();
            // Position tweens or springs would otherwise keep pulling the icon while it is
            // dragged.
            if (twPos != null) twPos.enabled = false;

            var sPos = GetComponent<SpringPosition>();
            if (sPos != null) sPos.enabled = false;

            NGUITools.MarkParentAsChanged(gameObject);
        }


        protected override void OnDragDropMove(Vector2 delta)
        {
            base.OnDragDropMove(delta);
            HighlightDropArea();
        }

        protected override void OnDragDropRelease(GameObject surface)
        {
            var dropArea = HighlightDropArea();
            var itemNotHandled = true;

            if (dropArea)
            {
                if (dropArea.IsKid == false)
                {
                    itemNotHandled = !Game.DropItemIntoTrash(Item);
                }
                else if (dropArea.IsKid)
                {
                    itemNotHandled = !Game.DropItemOnCharacter(Item);
                    
                    // HighlightDropArea set GOOD or BAD while hovering, so a refused drop resets
                    // the hero to NORMAL.
                    if(itemNotHandled)
                        Game.HeroManager.SetEmotion(HeroManager.eEmotion.NORMAL, true);
                }
            }

            // Covers refused drops and releases outside any DragArea.
            if (itemNotHandled)
            {
                ReturnToList(surface);
            }

            Game.DraggingItem = null;
        }

        public void ReturnToList(GameObject surface = null)
        {
            Game.DraggingItem = null;
            // Glides back to its anchor in 0.2 s, ignoring Time.timeScale; the base release and
            // StopDragging run only after it arrives.
            transform.DOMove(Table.anchor[AnchorNumber].position, 0.2f).SetEase(Ease.Linear).SetUpdate(true).OnComplete(() =>
            {
                base.OnDragDropRelease(surface);
                StopDragging(surface);
            });
        }

        protected override void OnDragDropEnd()
        {
            // Puts the icon back at its anchor's index among its siblings.
            base.transform.SetSiblingIndex(AnchorNumber);
        }

        private DragArea HighlightDropArea()
        {
            var targetArea = Physics2D.OverlapPointAll(mTrans.position)
                .FirstOrDefault(x => x.GetComponent<DragArea>() != null);

            if (targetArea)
            {
                var area = targetArea.GetComponent<DragArea>();

                if (area.IsKid)
                {
                    // GOOD only when the item is food, part of the quest and the next expected
                    // one; toys, non-edibles, extras and out-of-order items give BAD. All emotions
                    // here are forced, bypassing emotionActive.
                    if ((Item.type != KitchenItem.eType.TOY && Item.type != KitchenItem.eType.NO_EATABLE) && Item.IsQuest &&
                        Game.IsInOrder(Item))
                    {
                        Game.HeroManager.SetEmotion(HeroManager.eEmotion.GOOD, true);
                    }
                    else
                    {
                        Game.HeroManager.SetEmotion(HeroManager.eEmotion.BAD, true);
                    }
                }
                else
                {
                    Game.HeroManager.SetEmotion(HeroManager.eEmotion.NORMAL, true);
                }


                return area;
            }
            else
            {
                Game.HeroManager.SetEmotion(HeroManager.eEmotion.NORMAL, true);
            }

            return null;
        }
    }
}
