/*
 * Dresses a child character and reports each change of clothes. Init chooses boy or girl, hides
 * every item in cItems, collects the items under childGO that match the sex or are UNISEX, and
 * binds them to this character. PutOn and TakeOff keep WearItems up to date, hide or show the
 * default head and singlet under the affected slots, and push this character through ClothChanged.
 * Update turns touch or mouse input into Began, Moved and Ended phases. A raycast through
 * characterCamera maps the name of the hit bone to a worn item, which then runs its own drag. Init
 * must run before the other methods, because Items stays null until then.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace MiniGames.Weather
{
    public class WeatherCharacter : MonoBehaviour
    {
        /// <summary>
        /// Filled by the GetClothesList context menu and hidden item by item in ResetToDefault, so
        /// it must be filled before Init.
        /// </summary>
        public ClothesItemWeatherMiniGame[] cItems;
        public GameObject childGO;
        public GameObject headBoyDefaultGO;
        public GameObject headGirlDefaultGO;
        public GameObject bodySingletGO;

        /// <summary>
        /// Set only in Init, to the clothes under childGO that fit the character's sex.
        /// </summary>
        public ClothesItemWeatherMiniGame[] Items { get; private set; }

        /// <summary>
        /// Items currently worn, in the order they were put on. WearItemOnBone returns the first
        /// match, so earlier items win.
        /// </summary>
        private List<ClothesItemWeatherMiniGame> _wearItems = new List<ClothesItemWeatherMiniGame>();

        public List<ClothesItemWeatherMiniGame> WearItems
        {
            get { return _wearItems; }
        }

        /// <summary>
        /// Shared lock the items use to allow one drag at a time; Init opens it.
        /// </summary>
        public bool CanStartDragging {get;set;}

        private bool _isBoy;

        public Camera characterCamera;
        /// <summary>
        /// The item picked at touch start. It receives the Moved and Ended phases until release.
        /// </summary>
        private ClothesItemWeatherMiniGame _lastHitedGameObject;

        private ISubject<WeatherCharacter> _clothChanged = new Subject<WeatherCharacter>();

        public IObservable<WeatherCharacter> ClothChanged
        {
            get { return _clothChanged; }
        }

        private void OnDestroy()
        {
            // Completing the subject ends every subscription when the character is destroyed.
            _clothChanged.OnCompleted();
        }

        public void Init(bool isBoy, List<WeatherGame.eClothesType> targetSlots)
        {
            _isBoy = isBoy;
            ResetToDefault();
            CanStartDragging = true;
            WearItems.Clear();
            var sex = _isBoy ? WeatherGame.eClothesSex.MEN : WeatherGame.eClothesSex.WOMEN;
            // Inactive objects are included, because all clothes start hidden.
            var allClothes = childGO.GetComponentsInChildren<ClothesItemWeatherMiniGame>(true).Where(x => x.sex == sex || x.sex == WeatherGame.eClothesSex.UNISEX).ToList();
            Items = allClothes.ToArray();
            foreach (var clothes in Items)
            {
                clothes.SetCharacter(this);
                clothes.gameObject.SetActive(false);
            }

            headBoyDefaultGO.SetActive(isBoy);
            headGirlDefaultGO.SetActive(!isBoy);



            // 0 shows the default face.
            SetEmotion(0);
        }

        /// <summary>
        /// Removes every worn item that shares any slot with clothesTypes. For each one it shows
        /// the defaults under it, tells its UI and hides it. The repeated Contains check stops a
        /// second removal when an item matches on several slots. Example: an item worn on {BODY,
        /// BODY_OUTERWEAR} and a request for both slots: the first match removes it and later
        /// matches skip it. One event fires for each removed item unless activateUpdateClothesEvent
        /// is false.
        /// </summary>
        public void TakeOff(WeatherGame.eClothesType[] clothesTypes, bool activateUpdateClothesEvent = true)
        {
            foreach (var item in Items)
            {
                if (WearItems.Contains(item))
                {
                    foreach (var itemSlot in item.slots)
                    {
                        foreach (var slotType in clothesTypes)
                        {
                            if (Equals(itemSlot, slotType) && WearItems.Contains(item))
                            {
                                ShowHideDefaultClothes(item.slots, true);
                                if (item.itemUI)
                                {
                                    item.itemUI.TakeOff();
                                }

                                item.gameObject.SetActive(false);
                                WearItems.Remove(item);
                                if (activateUpdateClothesEvent)
                                    if (ClothChanged != null)
                                    {
                                        _clothChanged.OnNext(this);
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only HEAD and BODY have default objects. HEAD toggles the boy or girl head according to
        /// _isBoy, BODY toggles the singlet, and all other types are ignored.
        /// </summary>
        public void ShowHideDefaultClothes(WeatherGame.eClothesType[] clothesType, bool show)
        {
            foreach (var t in clothesType)
            {
                if (t == WeatherGame.eClothesType.HEAD)
                {
                    if (_isBoy)
                    {
                        headBoyDefaultGO.SetActive(show);
                    }
                    else
                    {
                        headGirlDefaultGO.SetActive(show);
                    }
                }

                if (t == WeatherGame.eClothesType.BODY)
                {
                    bodySingletGO.SetActive(show);
                }
            }
        }

        public ClothesItemWeatherMiniGame ByName(string clothesName)
        {
            // First throws InvalidOperationException when no item has that sName.
            return Items.First(x => x.sName == clothesName);
        }

        public void PutOn(string clothesName, ClothesDragDropItem itemUi)
        {
            // The item is looked up by the UI element's itemName.
            var item = ByName(itemUi.itemName);
            // MEN fits only a boy, WOMEN only a girl, UNISEX either. A mismatch leaves everything
            // unchanged.
            var result = item.sex == WeatherGame.eClothesSex.MEN && _isBoy ||
                         item.sex == WeatherGame.eClothesSex.WOMEN && !_isBoy ||
                         item.sex == WeatherGame.eClothesSex.UNISEX;

            if (result)
            {
                item.itemUI = itemUi;
                item.gameObject.SetActive(true);
                // Displaced items are removed silently before the new item is added. Adding first
                // would make TakeOff remove the new item too, since it shares its own slots. A
                // single event then reports the whole change.
                TakeOff(item.slots, false);
                WearItems.Add(item);
                ShowHideDefaultClothes(item.slots, false);
                _clothChanged.OnNext(this);
            }
        }

        /// <summary>
        /// Hides all five face objects, then shows one of them. happy always shows correct_clothes.
        /// Otherwise 0 is default, -1 cold, 1 hot, 2 correct and 1000 collision; any other value
        /// leaves all five hidden.
        /// </summary>
        public void SetEmotion(int clothesTemperature, bool happy = false)
        {
            // Read from childGO itself, not from its children.
            var emotions = childGO.transform.GetComponent<ChildController>();

            emotions.correct_clothes.gameObject.SetActive(false);
            emotions.defaultObj.gameObject.SetActive(false);
            emotions.cold.gameObject.SetActive(false);
            emotions.hot.gameObject.SetActive(false);
            emotions.collision.gameObject.SetActive(false);

            if (happy)
            {
                emotions.correct_clothes.gameObject.SetActive(true);
            }
            else
            {
                if (clothesTemperature == 0)
                {
                    emotions.defaultObj.gameObject.SetActive(true);
                }

                if (clothesTemperature == -1)
                {
                    emotions.cold.gameObject.SetActive(true);
                }

                if (clothesTemperature == 1)
                {
                    emotions.hot.gameObject.SetActive(true);
                }

                if (clothesTemperature == 1000)
                {
                    emotions.collision.gameObject.SetActive(true);
                }

                if (clothesTemperature == 2)
                {
                    emotions.correct_clothes.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Maps a bone name prefix to a slot; a name with no known prefix counts as BODY_OUTERWEAR.
        /// It returns the first worn item holding that slot. FOOTS falls back to SOCKS and
        /// BODY_OUTERWEAR falls back to BODY. Example: for a name starting with "Knee_", with socks
        /// worn and no shoes, the socks item is returned. Returns null when nothing matches.
        /// </summary>
        private ClothesItemWeatherMiniGame WearItemOnBone(string boneName)
        {
            var clothesType = WeatherGame.eClothesType.BODY_OUTERWEAR;
            if (boneName.StartsWith("Spine1_"))
            {
                clothesType = WeatherGame.eClothesType.BODY_OUTERWEAR;
            }

            else if (boneName.StartsWith("Hip_"))
            {
                clothesType = WeatherGame.eClothesType.LEGS;
            }

            else if (boneName.StartsWith("Knee_"))
            {
                clothesType = WeatherGame.eClothesType.FOOTS;
            }

            else if (boneName.StartsWith("Head_"))
            {
                clothesType = WeatherGame.eClothesType.HEAD;
            }

            else if (boneName.StartsWith("Wrist_"))
            {
                clothesType = WeatherGame.eClothesType.ACCESSORY;
            }

            else if (boneName.StartsWith("Sock_"))
            {
                clothesType = WeatherGame.eClothesType.SOCKS;
            }

            if (WearItems != null)
            {
                foreach (var item in WearItems)
                {
                    if (item.slots.Any(slotType => slotType == clothesType))
                    {
                        return item;
                    }
                }

                if (clothesType == WeatherGame.eClothesType.FOOTS)
                {
                    foreach (var item in WearItems)
                    {
                        if (item.slots.Any(slotType => slotType == WeatherGame.eClothesType.SOCKS))
                        {
                            return item;
                        }
                    }
                }


                if (clothesType == WeatherGame.eClothesType.BODY_OUTERWEAR)
                {
                    return WearItems.FirstOrDefault(item => item.slots.Any(slotType => slotType == WeatherGame.eClothesType.BODY)) ??
                           null;
                }
            }

            return null;
        }


        private void TouchLogic(TouchPhase touchPhase)
        {
            switch (touchPhase)
            {
                case TouchPhase.Began:
                    _lastHitedGameObject = null;

                    RaycastHit hit;
                    var ray = characterCamera.ScreenPointToRay(Input.mousePosition);
                    // Only objects with colliders can be hit, and the hit transform's name decides
                    // the slot.
                    if (Physics.Raycast(ray, out hit))
                    {
                        var item = WearItemOnBone(hit.transform.name);
                        if (item != null)
                        {
                            item.BeginDragging();
                            _lastHitedGameObject = item;
                        }
                    }

                    break;
                case TouchPhase.Moved:
                    if (_lastHitedGameObject != null)
                    {
                        _lastHitedGameObject.Dragging();
                    }

                    break;
                case TouchPhase.Ended:
                    if (_lastHitedGameObject != null)
                    {
                        _lastHitedGameObject.EndDragging();
                    }

                    // Cleared so that Moved phases without a new Began reach no item.
                    _lastHitedGameObject = null;
                    break;
            }
        }

        private void Update()
        {
            // The three checks run in order and only the first match acts each frame. A held mouse
            // button counts as Moved on every frame until the release frame, which falls through
            // to Ended. A stationary touch is not handled.
            if (Input.touches.Length >= 1 && Input.touches[0].phase == TouchPhase.Began || Input.GetMouseButtonDown(0))
            {
                TouchLogic(TouchPhase.Began);
            }
            else if (Input.touches.Length >= 1 && Input.touches[0].phase == TouchPhase.Moved || Input.GetMouseButton(0))
            {
                TouchLogic(TouchPhase.Moved);
            }
            else if (Input.touches.Length >= 1 && Input.touches[0].phase == TouchPhase.Ended || Input.GetMouseButtonUp(0))
            {
                TouchLogic(TouchPhase.Ended);
            }
        }

        [ContextMenu("GetClothesList")]
        public void GetClothesList()
        {
            // Without the true argument, only items active at the moment of the call are
            // collected.
            cItems = transform.GetComponentsInChildren<ClothesItemWeatherMiniGame>();
        }

        void ResetToDefault()
        {
            foreach (var item in cItems)
            {
                item.gameObject.SetActive(false);
            }

            // The singlet is the default body, shown until body clothes cover it.
            bodySingletGO.gameObject.SetActive(true);
        }
    }
}
