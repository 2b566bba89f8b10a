/*
 * Mirrors a semaphore's color as a flag: red sets isSemaphoreFired, green clears it, and yellow
 * leaves it as it was.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class SemaphoreState : MonoBehaviour
    {
        public Semaphore _semaphore;
        private IDisposable _subscription;

        public bool isSemaphoreFired { get; set; }

        void Start()
        {
            // Subscribes in Start, so changes made before Start are missed and the flag starts
            // false.
            _subscription = _semaphore.CurrentColorChanged.Subscribe(SemaphoreStateChange).AddTo(gameObject);
        }

        void SemaphoreStateChange(Semaphore.Color color)
        {
            switch (color)
            {
                case Semaphore.Color.Green:
                    isSemaphoreFired = false;
                    break;
                case Semaphore.Color.Yellow:
                    break;
                case Semaphore.Color.Red:
                    isSemaphoreFired = true;
                    break;
            }
        }

        void OnDestroy()
        {
            _subscription.Dispose();
        }
    }
}
