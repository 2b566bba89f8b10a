/*
 * Moves a character along a Line between its Start and End transforms with a DOTween tween exposed
 * as an observable, then reparents it under the end it reached. A view moves at most once, and
 * later Move calls complete without moving.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public enum Side
    {
        LeftStart,
        RightStart,
        CrosswalkEnd
    }

    /// <summary>
    /// Класс - Описывает поведение объектов персонажей на игровом поле
    /// </summary>
    public class CharacterView : MonoBehaviour
    {
        public Side Current;
        public float MoveTime;
        public Line Line;

        public IObservable<Unit> MoveTo(Vector3 targetPosition)
        {
            return Observable.Create<Unit>(observer =>
            {
                // The tween starts only on subscription, and the observable completes without
                // emitting a value.
                var tweener = transform.DOMove(targetPosition, MoveTime)
                    .OnComplete(observer.OnCompleted);

                // Disposing kills the tween with completion, so the view jumps to the target.
                return Disposable.Create(() => { tweener.Kill(true); });
            });
        }

        public IObservable<Unit> Move()
        {
            if (IsMoved)
            {
                return Observable.Empty<Unit>();
            }

            return MoveTo(OtherPosition)
                .DoOnCompleted(() =>
                {
                    IsMoved = true;
                    if (Line.Start.position == transform.position)
                    {
                        transform.SetParent(Line.Start);
                    }
                    else
                    {
                        transform.SetParent(Line.End);
                    }
                });
        }

        public bool IsMoved { get; private set; }

        public Vector3 OtherPosition
        {
            // Heads to Start only when parented under End; any other parent sends it to End.
            get { return Line.End == transform.parent ? Line.Start.position : Line.End.position; }
        }
    }
}
