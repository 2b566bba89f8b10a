/*
 * Drives one draggable passenger piece. Init shows the number child for its ticket. SetPosition
 * tweens the piece to a resting spot and records it as startPosition, and the drag methods move
 * the piece without letting it sink below that spot. The tweens use SetUpdate(true), so they keep
 * running when Time.timeScale is zero. The observable methods start nothing until subscribed and
 * complete without emitting values. On disposal they kill their tween with completion, so the
 * object lands on its target.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;
using UniRx;


namespace MiniGames.Wagons
{
    public class Passenger : MonoBehaviour
    {
        public int TicketNumber { get; private set; }

        public List<GameObject> numbersGOs;
        public Renderer mRenderer;
        [HideInInspector] public Vector3 startPosition;

        private Transform mTransform;

        private void Awake()
        {
            mTransform = transform;
            // The tag goes on the renderer's GameObject, which may differ from this one.
            mRenderer.tag = "Player";
        }

        public IObservable<Unit> SetPosition(Vector3 newPosition, float duration)
        {
            return Observable.Create<Unit>(observable =>
            {
                startPosition = newPosition;

                var tween = mTransform.DOMove(newPosition, duration).SetUpdate(true).OnComplete(observable.OnCompleted);

                return Disposable.Create(() => { tween.Kill(true); });
            });
        }

        public void Init(int ticketNumber)
        {
            TicketNumber = ticketNumber;
            for (int i = 0; i < numbersGOs.Count; i++)
            {
                // Only the child at index ticketNumber is enabled, so a number outside 0..Count-1
                // leaves every child hidden.
                numbersGOs[i].SetActive(i == ticketNumber);

                if (numbersGOs[i].activeInHierarchy)
                {
                    var render = numbersGOs[i].GetComponentInChildren<Renderer>();
                    render.receiveShadows = false;
                    render.shadowCastingMode = ShadowCastingMode.Off;
                }
            }
        }

        public void StartDrag()
        {
            transform.DOScale(Vector3.one * 1.1f, 0.1f).SetUpdate(true);
        }

        public IObservable<Unit> ZoomInTicket(float duration)
        {
            return Observable.Create<Unit>(observable =>
            {
                // Scales the shared parent of the number children so all digits grow together,
                // which requires numbersGOs to be non-empty.
                var tweener = numbersGOs[0].transform.parent
                    .DOScale(new Vector3(1.5f, 1.5f, 1f), duration)
                    .SetUpdate(true)
                    .OnComplete(observable.OnCompleted);

                return Disposable.Create(() => tweener.Kill(true));
            });
        }

        public IObservable<Unit> ZoomTicker(float duration)
        {
            return ZoomInTicket(duration)
                .Concat(ZoomOutTicket(duration));
        }


        public IObservable<Unit> ZoomOutTicket(float duration)
        {
            return Observable.Create<Unit>(observable =>
            {
                var tweener = numbersGOs[0].transform.parent.DOScale(Vector3.one, duration)
                    .SetUpdate(true)
                    .OnComplete(observable.OnCompleted);
                return Disposable.Create(() => { tweener.Kill(true); });
            });
        }


        public void Drag(Vector3 offset)
        {
            // Clamps downward motion at startPosition.y. With y at 0.2, a start of 0 and an offset
            // of -0.5, offset.y becomes -0.2 and the passenger stops at 0. The z offset is
            // dropped.
            if (mTransform.position.y + offset.y < startPosition.y)
            {
                offset.y = startPosition.y - mTransform.position.y;
            }

            mTransform.position += new Vector3(offset.x, offset.y, 0f);
        }

        public void EndDrag(bool seatInTrain)
        {
            if (seatInTrain)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                mTransform.DOMove(startPosition, 0.3f).SetUpdate(true);
                // Undoes StartDrag's 1.1 scale at once while the position tweens back.
                transform.localScale = Vector3.one;
            }
        }
    }
}
