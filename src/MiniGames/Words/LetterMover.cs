/*
 * Forwards each drop that follows a take from an ILetterAnimation source to the game. The taken
 * letter is remembered, and the stored letter is cleared after each drop.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiniGames.Words
{
    public class LetterMover : UIBehaviour
    {
        private Letter _currentLetter;
        [SerializeField] private WordsGame _game;

        CompositeDisposable _subscriptions = new CompositeDisposable();

        public void Init(ILetterAnimation letterAnimation, Word word)
        {
            _subscriptions.Clear();
            // The Clear above and the Dispose in OnDestroy end these subscriptions.
            letterAnimation.LetterDropped.Subscribe(OnDropped).AddTo(_subscriptions);
            letterAnimation.LetterTaken.Subscribe(OnTaken).AddTo(_subscriptions);
            letterAnimation.PositionChanged.Subscribe(OnChanged).AddTo(_subscriptions);
        }

        /// <summary>
        /// A drop with no take before it is not forwarded. The letter forwarded is the dropped
        /// argument, not the remembered one.
        /// </summary>
        private void OnDropped(Letter letter)
        {
            if (_currentLetter != null)
            {
                _game.OnLetterDropped(letter);
            }
            _currentLetter = null;
        }

        private void OnTaken(Letter letter)
        {
            _currentLetter = letter;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _subscriptions.Dispose();
        }

        private void OnChanged(Vector3 position)
        {
            if (_currentLetter != null)
            {
            }
        }
    }
}
