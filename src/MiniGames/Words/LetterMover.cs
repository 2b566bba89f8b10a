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
            // These subscriptions are not added to _subscriptions, so the Clear above and the
            // Dispose in OnDestroy do not end them.
            letterAnimation.LetterDropped.Subscribe(OnDropped);
            letterAnimation.LetterTaken.Subscribe(OnTaken);
            letterAnimation.PositionChanged.Subscribe(OnChanged);
        }

        private void OnDropped(Letter letter)
        {
            // The game hears about a drop only when a take was seen first.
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
