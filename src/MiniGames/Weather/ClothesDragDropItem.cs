/*
 * Draggable clothing item for the weather game. On Start, the label and icon are filled from
 * itemName by looking it up in spriteNames. A CanStartDragging flag on the game's character allows
 * only one item to be taken at a time and is reset on release or take-off. An item released left
 * of x -0.22 is handed to the game through PutOn and hidden. TakeOff shows it again and returns it
 * to the items container.
 */
using UnityEngine;

namespace MiniGames.Weather
{
    // Script attached to draggable items
    public class ClothesDragDropItem : UIDragDropItemWithPause 
    {
        public string itemName;
        public UILabel label;
        [SerializeField] private WeatherGame _game;
        public UISprite icon;
        public GameObject Hand;

        [System.Serializable]
        public struct SpriteName
        {
            public string name;
            public string spriteName;
        }

        public SpriteName[] spriteNames;

        protected override void Start()
        {
            label.text = itemName;
            foreach (var spriteName in spriteNames)
            {
                // Uses the first entry whose name matches; if none matches, the icon keeps its
                // current sprite.
                if (spriteName.name == itemName)
                {
                    icon.spriteName = spriteName.spriteName;
                    break;
                }
            }
            base.Start();
        }

        protected override void StartDragging()
        {
            if (_game == null || !_game.character.CanStartDragging) return;

            // Cleared before the sound and the alive check, so the flag is set again only through
            // release or TakeOff.
            _game.character.CanStartDragging = false;
            
            _game.PlaySoundByName("Clothes_take");
            if (!_game.IsAlive) return;
            base.StartDragging();
        }

        protected override void OnDragDropRelease(GameObject surface)
        {
            _game.character.CanStartDragging = true;
            if (_game.IsAlive)
            {
                // The drop counts only when the item's world x ends left of -0.22.
                if (transform.position.x < -0.22f)
                {
                    _game.PutOn(itemName, this);
                    gameObject.SetActive(false);
                }
            }
            base.OnDragDropRelease(surface);
        }

        public void StartDragFromCharacter(Vector2 position)
        {
            // The ray's origin is used as the world point under the screen position, flattened to
            // z = 0.
            Vector3 pos3d = _game.character.characterCamera.ScreenPointToRay(position).origin;
            pos3d.z = 0;
            transform.position = pos3d;
            gameObject.SetActive(true);
        }

        public void DragFromCharacter(Vector2 position)
        {

            Vector3 pos3d = _game.character.characterCamera.ScreenPointToRay(position).origin;
            pos3d.z = 0;
            transform.position = pos3d;
        }

        public void TakeOff()
        {
            gameObject.SetActive(true);
            // Ends the drag state in the base class with no surface.
            base.OnDragDropRelease(null);
            Transform itemsContainer = _game.itemsContainer.transform;
            if (transform.parent != itemsContainer)
            {
                transform.SetParent(itemsContainer);
                // The container re-lays out its children, and toggling the item inactive and
                // active makes Unity call OnDisable and OnEnable on its components.
                _game.itemsContainer.repositionNow = true;
                enabled = true;
                gameObject.SetActive(false);
                gameObject.SetActive(true);
            }
            _game.character.CanStartDragging = true;
        }
    }
}
