/*
 * A clothing item worn by a character that can be dragged off by touch. WeatherCharacter's input
 * handling calls BeginDragging, Dragging and EndDragging. Those pass UICamera.lastEventPosition to
 * the private handlers, which hide the sprite, reveal the default clothes under the item's slots
 * and drive the linked itemUI. On release, a horizontal move past allowOffset takes the item off;
 * otherwise it stays worn. SetCharacter must run first, because every handler uses _character.
 */
using System;
using UnityEngine;

namespace MiniGames.Weather
{
    public class ClothesItemWeatherMiniGame : MonoBehaviour
    {
        public string sName;
        /// <summary>
        /// The clothing types this item occupies. They decide which worn items it displaces and
        /// which default head or body objects it covers.
        /// </summary>
        public WeatherGame.eClothesType[] slots;
        /// <summary>
        /// Checked against the character's sex in WeatherCharacter.Init and PutOn; UNISEX fits
        /// both.
        /// </summary>
        public WeatherGame.eClothesSex sex;
        public Boolean summer;
        public Boolean spring;
        public Boolean autumn;
        public Boolean winter;

        /// <summary>
        /// Set by WeatherCharacter.PutOn to the UI element that placed this item.
        /// </summary>
        public ClothesDragDropItem itemUI;

        private WeatherCharacter _character;
        private Transform mTransform;
        /// <summary>
        /// World position captured in Awake and restored at the end of every drag.
        /// </summary>
        private Vector3 startPosition;
        private Vector2 startMovePosition;
        private WeatherGame _game;

        /// <summary>
        /// Horizontal distance, in the units of the event positions, that a drag must exceed to
        /// count as taking the item off.
        /// </summary>
        private float allowOffset = 50f;

        void Awake()
        {
            mTransform = transform;
            startPosition = mTransform.position;
        }

        private void Start()
        {
            // The first WeatherGame found in the scene. Its IsAlive flag gates all three drag
            // handlers.
            _game = FindObjectOfType<WeatherGame>();
        }

        public void SetCharacter(WeatherCharacter character)
        {
            _character = character;
        }

        public void TakeOff()
        {
            gameObject.SetActive(false);
            itemUI.TakeOff();
        }

        private void SetVisible(Boolean visible)
        {
            // Toggles only the UISprite component, so the GameObject itself stays active while it
            // is being dragged.
            GetComponent<UISprite>().enabled = visible;
        }

        private void OnTouchMouseDown(Vector2 position)
        {
            if (!_game.IsAlive)
            {
                return;
            }

            SetVisible(false);
            // Reveals the default head or body under the item while it is being dragged away.
            _character.ShowHideDefaultClothes(slots, true);
            itemUI.StartDragFromCharacter(position);
            startMovePosition = position;
        }

        private void OnTouchMouseDrag(Vector2 position)
        {
            if (!_game.IsAlive)
            {
                return;
            }

            itemUI.DragFromCharacter(position);
        }

        private void OnTouchMouseUp(Vector2 position)
        {
            if (!_game.IsAlive)
            {
                return;
            }

            // Only the x distance counts. Example: the drag starts at x 100; releasing at x 160
            // gives 60, which is above 50, so the item comes off. Releasing at x 130 keeps it on.
            // Vertical movement is ignored.
            if (startMovePosition.x - position.x > allowOffset || position.x - startMovePosition.x > allowOffset)
            {
                _character.TakeOff(slots);
                _character.ShowHideDefaultClothes(slots, true);
            }
            else
            {
                // The item stays worn, so the drag visual is hidden and the defaults under it are
                // covered again.
                itemUI.gameObject.SetActive(false);
                _character.ShowHideDefaultClothes(slots, false);
            }

            SetVisible(true);
            mTransform.position = startPosition;
        }

        public void BeginDragging()
        {
            // Acts as a lock shared by all items of the character, allowing one drag at a time.
            // EndDragging releases it.
            if ( _character.CanStartDragging == false )
                return;

            _character.CanStartDragging = false;
            OnTouchMouseDown(UICamera.lastEventPosition);
        }

        public void Dragging()
        {
            OnTouchMouseDrag(UICamera.lastEventPosition);
        }

        public void EndDragging()
        {
            // The lock is released before the release handling, even when the game is no longer
            // alive.
            _character.CanStartDragging = true;

            OnTouchMouseUp(UICamera.lastEventPosition);
        }
    }
}
