/*
 * Tints a sprite to match a Semaphore's current color, updating whenever CurrentColorChanged
 * emits.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class SemaphoreSwitcherButton : MonoBehaviour
    {
        public Semaphore Semaphore;
        
        private IDisposable _subscription;

        [SerializeField]
        private SpriteRenderer _sprite;
        /// <summary>
        /// These tints default to Unity's pure red, yellow and green and can be overridden per
        /// instance in the inspector.
        /// </summary>
        [SerializeField] private Color _redColor = Color.red;
        [SerializeField] private Color _yellowColor = Color.yellow;
        [SerializeField] private Color _greenColor = Color.green;

        private void Start()
        {
            // Subscribing in Start requires Semaphore to be assigned; AddTo(gameObject) also ties
            // the subscription to this object's lifetime, alongside the disposal in OnDestroy.
            _subscription = Semaphore
                .CurrentColorChanged
                .Subscribe(ColorChanged)
                .AddTo(gameObject);
        }

        private void ColorChanged(Semaphore.Color color)
        {
            switch (color)
            {
                case Semaphore.Color.Green:
                    _sprite.color = _greenColor;
                    break;
                case Semaphore.Color.Yellow:
                    _sprite.color = _yellowColor;
                    break;
                case Semaphore.Color.Red:
                    _sprite.color = _redColor;
                    break;
                default:
                    // Colors outside the three handled values throw rather than leaving the sprite
                    // unchanged.
                    throw new ArgumentOutOfRangeException(nameof(color), color, null);
            }
        }

        private void OnDestroy()
        {
            _subscription.Dispose();
        }
    }
}
