/*
 * A draggable letter tile that keeps its character and sprite and runs its own tweens: a delayed
 * shake, an error blink, a fade-out, and a fly-into-a-parent animation exposed as an observable.
 * Shake, blink and the fly sequence use SetUpdate(true), so they ignore Time.timeScale.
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
    public class Letter : UIBehaviour
    {
        [SerializeField] private Image _targetImage;
        [SerializeField] private Image _background;

        public char Character { get; private set; }
        public Vector3 Position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        [SerializeField] private float _shakeDuration = 1f;
        [SerializeField] private float _shakeStrength = 1f;
        [SerializeField] private int _shakeVibrato = 8;
        [SerializeField] private Color _errorBlinkColor = Color.red;
        [SerializeField] private float _errorBlinkTime = 0.2f;

        private Tweener _shakeTween;
        private Tweener _fadeTween;

        public bool IsDraggable = true;
        private Tweener _blinkTween;

        public void Init(char character, Sprite characterSprite)
        {
            Character = character;
            _targetImage.sprite = characterSprite;
        }

        public void Fade(float animationTime)
        {
            // An existing CanvasGroup is reused, so repeated fades don't stack components.
            var canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();
            _fadeTween = canvasGroup.DOFade(0f, animationTime);
        }

        /// <summary>
        /// Kill(true) jumps the shake to its end before stopping it, and scale is then forced back
        /// to 1. Only the most recent shake tween is stopped, because each StartShake overwrites
        /// the field.
        /// </summary>
        public void EndShake()
        {
            if (_shakeTween != null)
            {
                _shakeTween.Kill(true);
                this.transform.localScale = Vector3.one;
            }
        }
        
        public void StartShake(bool instant = false)
        {
            // Unless instant is set, the shake begins five seconds after this call.
            _shakeTween = transform.DOShakeScale(_shakeDuration, _shakeStrength, _shakeVibrato, 90, true).SetUpdate(true);
            if (!instant)
                _shakeTween.SetDelay(5f);
        }

        public void BlinkWrong()
        {
            // Two Yoyo loops go to the error color and back, taking 2 × _errorBlinkTime in all
            // (0.4 s at the default 0.2).
            _blinkTween = _background.DOColor(_errorBlinkColor, _errorBlinkTime).SetUpdate(true).SetLoops(2, LoopType.Yoyo);
        }

        /// <summary>
        /// Reparents the tile to targetTransform, then tweens size delta to zero, local position to
        /// the parent's origin and local rotation to rotation all together. It emits this tile and
        /// completes when the sequence ends. Disposing kills the sequence with completion, which
        /// snaps the tile to its end state.
        /// </summary>
        public IObservable<Letter> AnimateToZero(Transform targetTransform, float animationTime, Vector3 rotation)
        {
            return Observable.CreateSafe<Letter>(observable =>
            {
                transform.SetParent(targetTransform);
                var seq = DOTween.Sequence();
                seq.Join(((RectTransform) transform).DOSizeDelta(Vector3.zero, animationTime, false));
                seq.Join(transform.DOLocalMove(Vector3.zero, animationTime));
                seq.Join(transform.DOLocalRotate(rotation, animationTime));
                    seq.SetUpdate(true);
                seq.OnComplete(() =>
                {
                    observable.OnNext(this);
                    observable.OnCompleted();
                });
                seq.Play();
                return Disposable.Create(() =>
                {
                    seq.Kill(true);
                });
            });
            
        }
    }
}
