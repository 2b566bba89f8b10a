/*
 * Pedestrian light with only green and red lamps, where yellow shows as red. Both switch paths go
 * through ToColor, which sets the lamps and then CurrentColor, so every change is published to
 * CurrentColorChanged.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class PedastrialSemaphore : Semaphore
    {
        public GameObject GreenColor;
        public GameObject RedColor;

        protected override bool IsSameColor(Color color)
        {
            // Yellow counts as unchanged while red is lit, because the two look the same on this
            // light.
            return color == CurrentColor || (color == Color.Yellow && CurrentColor == Color.Red);
        }

        protected override void SwitchInstantAnimation(Color color)
        {
            ToColor(color);
        }

        public override bool IsFobidden
        {
            // Forbidden for both red and yellow.
            get { return CurrentColor != Color.Green; }
        }

        protected override IObservable<Unit> SwitchAnimation(Color color)
        {
            if (IsSameColor(color))
            {
                return Observable.Empty(Unit.Default);
            }
           
            // The switch happens on subscription and completes at once, with no delay.
            return Observable.Create<Unit>(observer =>
            {
                ToColor(color);
                observer.OnCompleted();
                return Disposable.Empty;
            });    
        }

        void ToColor(Color color)
        {
            GreenColor.SetActive(false);
            RedColor.SetActive(false);


            switch (color)
            {
                case Color.Green:
                    GreenColor.SetActive(true);
                    break;
                case Color.Yellow:
                case Color.Red:
                    RedColor.SetActive(true);
                    break;
                default:
                    // Reached only by a value outside the three enum members.
                    throw new ArgumentOutOfRangeException("color", color, null);
            }
            CurrentColor = color;
        }
    }
}
