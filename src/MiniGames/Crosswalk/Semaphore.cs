/*
 * Base traffic light that tracks its color, publishes every change, and passes switches along two
 * link lists: opposite links get the inverse color, other links the same color. SwitchInstant and
 * Switch walk the link graph depth first with a shared visited list, so cycles end and each
 * semaphore is set once per call. A click, unless blocked or already switching, is published and
 * then starts an animated switch to the inverse of the current color.
 */
using System; 
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;

namespace MiniGames.Crosswalk
{
    public abstract class Semaphore : MonoBehaviour
    {
        /// <summary>
        /// Linked semaphores that are set to the inverse color whenever this one switches.
        /// </summary>
        public Semaphore[] OppositeConnected;
        public Semaphore[] OthersConnected;
        private IDisposable _switching;

        private Color _currentColor;

        ISubject<Color> _currentColorChanged = new Subject<Color>();

        public Color CurrentColor
        {
            get { return _currentColor; }
            set
            {
                // Publishes on every assignment, even when the value has not changed.
                _currentColor = value;
                _currentColorChanged.OnNext(_currentColor);
            }
        }

        protected abstract bool IsSameColor(Color color);

        public abstract bool IsFobidden { get; }

        public IObservable<Color> CurrentColorChanged
        {
            get { return _currentColorChanged; }
        }

        ISubject<Semaphore> _clicked = new Subject<Semaphore>();

        public IObservable<Semaphore> Clicked
        {
            get { return _clicked; }
        }

        /// <summary>
        /// semaphores is the visited list; callers leave it null to start a new walk.
        /// </summary>
        public void SwitchInstant(Color color, List<Semaphore> semaphores = null)
        {
            if (semaphores == null)
            {
                semaphores = new List<Semaphore> { this };
            }
            else
            {
                // A semaphore already visited stops the walk, so mutual links such as A opposite B
                // and B opposite A end after both are set.
                if (semaphores.Contains(this))
                {
                    return;
                }
                semaphores.Add(this);
            }
            SwitchInstantAnimation(color);
            foreach (var semaphore in OppositeConnected)
            {
                semaphore.SwitchInstant(OppositeColor(color), semaphores);    
            }

            foreach (var semaphore in OthersConnected)
            {
                semaphore.SwitchInstant(color, semaphores);    
            }
            
        }

        public IObservable<Unit> Switch(Color color, List<Semaphore> semaphores = null)
        {
            if (semaphores == null)
            {
                semaphores = new List<Semaphore> { this };
            }
            else
            {
                if (semaphores.Contains(this))
                {
                    return Observable.Empty(Unit.Default);
                }
                semaphores.Add(this);
            }
            // The own animation and both link sets run in parallel, and the result completes when
            // all of them have. Example: clicking a green semaphore switches it to red, its
            // opposite links to green and its other links to red.
            return Observable.Merge(SwitchAnimation(color),
                    Observable.Merge(OppositeConnected.Select(x => x.Switch(OppositeColor(color), semaphores))))
                .Merge(
                    Observable.Merge(OthersConnected.Select(x => x.Switch(color, semaphores))))
                    ;
        }

        protected abstract void SwitchInstantAnimation(Color color);
        protected abstract IObservable<Unit> SwitchAnimation(Color color);

        public bool IsBlockSemaphoreClick { get; set; }

        public void OnClicked()
        {
            if (!IsBlockSemaphoreClick && _switching == null)
            {
                _clicked.OnNext(this);

                // _switching stays set until the switch completes, fails or is disposed, so clicks
                // during an animation are ignored.
                _switching = Switch(OppositeColor(CurrentColor)).Finally(() => { _switching = null; }).Subscribe();
            }
        }

        public enum Color
        {
            Green,
            Yellow,
            Red
        }

        private void OnDestroy()
        {
            // Completing the stream tells subscribers that no further colors will come.
            _currentColorChanged.OnCompleted();
            if (_switching != null)
            {
                _switching.Dispose();
            }
        }

        /// <summary>
        /// Only green and red have an opposite; yellow throws, so only those two colors can be
        /// propagated.
        /// </summary>
        protected Color OppositeColor(Color color)
        {
            switch (color)
            {
                case Color.Green:
                    return Color.Red;
                case Color.Red:
                    return Color.Green;
                default:
                    throw new ArgumentOutOfRangeException("color", color, null);
            }
        }

	   public void ClearConnections()
	   {
		  // Empty arrays rather than null, so the propagation loops still run and simply find
		  // nothing to visit.
		  OthersConnected = new Semaphore[]{};
		  OppositeConnected = new Semaphore[]{};
	   }
    }
}
