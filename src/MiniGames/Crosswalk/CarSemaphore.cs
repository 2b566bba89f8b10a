/*
 * Shows a car traffic light by enabling one of three lamp objects. An instant switch sets the
 * color directly. The animated switch returns an observable that, once subscribed, lights yellow,
 * waits _switchTime seconds, then lights the target color; if the color is unchanged it completes
 * at once. IsFobidden is false only for green.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class CarSemaphore : Semaphore
    {
        public GameObject GreenColor; 
        public GameObject YellowColor; 
        public GameObject RedColor;
        [SerializeField] private float _switchTime = 0.5f;

        protected override bool IsSameColor(Color color)
        {
            return CurrentColor == color;
        }

        protected override void SwitchInstantAnimation(Color color)
        {
            ToColor(color);
        }

        public override bool IsFobidden
        {
            get { return CurrentColor != Color.Green; }
        }

        protected override IObservable<Unit> SwitchAnimation(Color color)
        {
            if (IsSameColor(color))
            {
                return Observable.Empty<Unit>();
            }

            // Concat subscribes each part only after the previous one completes, which keeps the
            // yellow lamp, the delay and the final color in that order.
            return Observable.Concat(
                Observable.ReturnUnit().DoOnSubscribe(() => ToColor(Color.Yellow)),
                Observable.ReturnUnit().Delay(TimeSpan.FromSeconds(_switchTime)),
                Observable.ReturnUnit().DoOnSubscribe(() => ToColor(color)));
        }

        private void ToColor(Color color)
        {
            GreenColor.SetActive(false);
            YellowColor.SetActive(false);
            RedColor.SetActive(false);
  
            switch (color)
            {
                case Color.Green:
                    GreenColor.SetActive(true);
                    break;
                case Color.Yellow:
                    YellowColor.SetActive(true);
                    break;
                case Color.Red:
                    RedColor.SetActive(true);
                    break;
                default:
                    // The lamps are already cleared, so an unknown color throws with every lamp
                    // off and CurrentColor unchanged.
                    throw new ArgumentOutOfRangeException("color", color, null);
            }

            CurrentColor = color;
        }
    }
}
