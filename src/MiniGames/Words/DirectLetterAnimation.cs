/*
 * Moves a letter tile straight to a target point in one second, with no pointer input, and reports
 * take, position and drop through the same streams a drag source uses.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace MiniGames.Words
{
    public class DirectLetterAnimation : ILetterAnimation
    {
        private readonly ISubject<Vector3> _positionChanged = new Subject<Vector3>();
        private readonly ISubject<Letter> _letterTaken = new Subject<Letter>();
        private readonly ISubject<Letter> _letterDropped = new Subject<Letter>();
        public IObservable<Vector3> PositionChanged => _positionChanged;

        public IObservable<Letter> LetterTaken => _letterTaken;

        public IObservable<Letter> LetterDropped => _letterDropped;

        /// <summary>
        /// Cold: each subscription starts a new tween. It reports the take at once, every tween
        /// step's position while moving, and the drop when the tween completes, then emits the
        /// letter to the subscriber and completes.
        /// </summary>
        public IObservable<Letter> Move(Letter letter, Vector3 to)
        {
            return Observable.Create<Letter>(observer =>
            {
                _letterTaken.OnNext(letter);
                DOTween.To(() => letter.Position, x => letter.Position = x, to, 1.0f)
                    .OnUpdate(() => _positionChanged.OnNext(letter.Position))
                    .OnComplete(() =>
                    {
                        _letterDropped.OnNext(letter);
                        observer.OnNext(letter);
                        observer.OnCompleted();
                    });
                return Disposable.Empty;
            });
        }
    }
}
