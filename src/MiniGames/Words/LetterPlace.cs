/*
 * A slot in the answer row that shows a faint guide sprite for its target letter and takes in a
 * tile flown into it. After a tile arrives, the guide brightens to white while the tile fades out.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MiniGames.Words
{
    public class LetterPlace : UIBehaviour
    {
        public RectTransform Transform;
        public Image TargetImage;
        [SerializeField]
        private Color[] _colorsTransparency = new[]
        {
            new Color(0f, 0f, 0f, 0.36f),
            new Color(0f, 0f, 0f, 0.18f),
            new Color(0f, 0f, 0f, 0.10f)
        };

        private char _targetLetter;

        CompositeDisposable _subscriptions = new CompositeDisposable();

        public char TargetLetter
        {
            get { return _targetLetter; }
            set { 
                // Only a real change looks up a sprite. Because the field starts as '\0', setting
                // '\0' first does nothing.
                if (_targetLetter != value)
                {
                    _targetLetter = value;
                    UpdateForCharacter();
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        private void UpdateForCharacter()
        {
            // Searches the scene for the config on every change, so a WordResourceConfig must
            // exist in the scene.
            var resources = FindObjectOfType<WordResourceConfig>();
			var sprite = resources.GetSpriteFor(_targetLetter);
			TargetImage.sprite = sprite;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void Clear()
        {
            Transform.DestroyChildren();
        }

        public bool HasLetter
        {
            // Reads only the active state: a hidden slot counts as holding a letter.
            get { return !gameObject.activeSelf; }
        }

        /// <summary>
        /// Dragging is turned off when the subscription starts, before the flight. When the tile
        /// arrives, the guide tweens to white and the tile fades over the same fadeTime. The result
        /// is one Unit and then completion.
        /// </summary>
        public IObservable<Unit> AddLetter(Letter letter, float flyTime, float fadeTime)
        {
            return letter.AnimateToZero(Transform, flyTime, Vector3.zero)
                .DoOnSubscribe(() =>
                {
                    letter.IsDraggable = false;
                })
                .DoOnCompleted(() =>
                {
                    TargetImage.DOColor(Color.white, fadeTime).OnComplete(() =>{});
                    letter.Fade(fadeTime);
                }).Select(_ => Unit.Default);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _subscriptions.Clear();
        }

        /// <summary>
        /// Guide alpha comes from the word's letter count: 4 or fewer letters give 0.36, 5 give
        /// 0.18, and 6 or more give 0.10.
        /// </summary>
        public void Init(Word word)
        {
            if (word.Letters.Count < 5)
            {
                TargetImage.color = _colorsTransparency[0];
            }
            else if (word.Letters.Count < 6)
            {
                TargetImage.color = _colorsTransparency[1];
            }
            else 
                TargetImage.color = _colorsTransparency[2];

        }
    }
}
