/*
 * Turns pointer drags on letter tiles into taken, position and dropped streams, allowing one tile
 * to be held at a time. Init subscribes to every tile's begin, drag and end events. A begin on a
 * draggable tile while none is held makes it current, starts its shake and reports it taken. Drags
 * move the current tile and report its position. An end on that same tile stops the shake, reports
 * the drop and frees the slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiniGames.Words
{
    public class LetterDragManager : ILetterAnimation
    {
        public IObservable<Vector3> PositionChanged => _positionChanged;

        public IObservable<Letter> LetterTaken => _letterTaken;

        public IObservable<Letter> LetterDropped => _letterDropped;

        private Letter[] _letters;
        private Letter _currentLetter;
        private readonly ISubject<Vector3> _positionChanged = new Subject<Vector3>();
        private readonly ISubject<Letter> _letterTaken = new Subject<Letter>();
        private readonly ISubject<Letter> _letterDropped = new Subject<Letter>();

        private CompositeDisposable _compositeDisposable = new CompositeDisposable();

        public void Init(IEnumerable<Letter> letters)
        {
            _letters = letters.ToArray();
            // Ends the subscriptions from any earlier Init, so calling Init again does not report
            // events twice.
            _compositeDisposable.Clear();
            foreach (var letter in _letters)
            {
                var localLetter = letter;
                // IsDraggable is checked only when a drag begins. End events are not filtered, so
                // a held tile that turns non-draggable is still dropped.
                letter.OnBeginDragAsObservable().Select(_ => localLetter).Where(l => l.IsDraggable).Subscribe(OnBeginDrag).AddTo(_compositeDisposable);
                letter.OnEndDragAsObservable().Select(_ => localLetter).Subscribe(OnEndDrag).AddTo(_compositeDisposable);
                // Drag events from any tile move whichever tile is current.
                letter.OnDragAsObservable().Subscribe(OnDrag).AddTo(_compositeDisposable);
            }
        }

        private void OnDrag(PointerEventData eventData)
        {
            if (_currentLetter)
            {
                Vector3 position;
                // Converts the pointer's screen point to a world point on the plane of the held
                // tile, using the camera that took the press.
                RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform) _currentLetter.transform, eventData.position, eventData.pressEventCamera, out position);
                _currentLetter.Position = position;
                _positionChanged.OnNext(position);
            }
        }

        private void OnEndDrag(Letter letter)
        {
            // Only one drop is reported for each take; an end-drag event for a tile that was not
            // taken is ignored.
            if (_currentLetter == letter)
            {
                letter.EndShake();
                _letterDropped.OnNext(letter);
                _currentLetter = null;
            }
        }

        private void OnBeginDrag(Letter letter)
        {
            // Unity's object-to-bool check treats a destroyed tile the same as none.
            if (!_currentLetter)
            {
                _currentLetter = letter;
                // Not instant, so the tile starts shaking only if it is held five seconds.
                letter.StartShake();
                _letterTaken.OnNext(letter);
            }
        }
    }
}
