/*
 * Keeps one playfield's semaphores, crosswalks and cars manager, and offers merged click streams
 * to the gameplay controllers. Init sets one random semaphore to a random color, starts the cars
 * and sets up the semaphores by mission mode. Easy mode toggles the first semaphore on a timer and
 * blocks clicks, and hard mode cuts the links between semaphores. Characters enter through Spawn
 * or AddTarget, which place them on the crosswalk that touches the given side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class GameField : MonoBehaviour
    {
        [SerializeField]
        Semaphore[] _semaphores;
        [SerializeField] CrosswalkInstance[] _crosswalkInstances;
        [SerializeField] CarsManager _carsManager;
        /// <summary>
        /// Seconds between automatic switches in easy mode.
        /// </summary>
        private float semaphoreTimeDelay = 5.5f;

        /// <summary>
        /// Owns the auto-switch subscription; it is cleared on each Init and disposed with the
        /// object.
        /// </summary>
        [SerializeField] private CompositeDisposable _subscriptions = new CompositeDisposable();

        public CharacterFactory CharacterFactory { get; set; }

        public IEnumerable<CrosswalkInstance> CrossWalks
        {
            get { return _crosswalkInstances; }
        }

        public CarsManager GetCarsManager()
        {
            return _carsManager;
        }

        public IObservable<CrosswalkInstance> CrosswalksClicked
        {
            // Builds a new merged stream on each read, covering every crosswalk in the array at
            // that moment.
            get { return _crosswalkInstances.Select(x => x.Clicked).Merge(); }
        }

        public IObservable<Semaphore> SemaphoreClicked
        {
            get { return _semaphores.Select(x => x.Clicked).Merge(); }
        }

        public CrosswalkInstance GetCrosswalk(Side side)
        {
            // First crosswalk whose start or end matches the side, or null when none does.
            return _crosswalkInstances.FirstOrDefault(x => x.StartPosition == side || x.EndPosition == side);
        }

        public void Init(Mission mission)
        {
            // Clearing first stops an earlier auto-switch loop, so calling Init again does not
            // stack timers.
            _subscriptions.Clear();
            // SwitchInstant spreads the chosen color through that semaphore's links, so the
            // semaphores connected to it are set as well.
            _semaphores.Random().SwitchInstant(UnityEngine.Random.value > 0.5f ? Semaphore.Color.Red : Semaphore.Color.Green);
            _carsManager.InitCarsMovement();
            switch (mission.Mode)
            {
                case MissionMode.Easy:
                    TimeAutoSwitching(semaphoreTimeDelay).Subscribe().AddTo(_subscriptions);
                    BlockSemaphoreClickState(true);
                    break;
                case MissionMode.Medium:
                    BlockSemaphoreClickState(false);
                    break;
                case MissionMode.Hard:
                    // Links are removed before clicks are allowed, so each semaphore in hard mode
                    // switches alone.
                    RemoveSemaphoreConnections();
                    BlockSemaphoreClickState(false);
                    break;
            }
        }
        void RemoveSemaphoreConnections()
        {
            foreach (var semaphore in _semaphores)
            {
                semaphore.ClearConnections();
            }
        }

        void BlockSemaphoreClickState(bool state)
        {
            foreach (var semaphore in _semaphores)
            {
                semaphore.IsBlockSemaphoreClick = state;
            }
        }
        private IObservable<Unit> TimeAutoSwitching(float timeDelay)
        {
            return Observable.Repeat(Observable.Create<Semaphore>(observable =>
            {
                // Each repetition reads the first semaphore's color again, so the toggle follows
                // its current state. Because Delay also holds back completion, Repeat waits the
                // delay before the next toggle: green becomes red, then after 5.5 s it becomes
                // green again.
                var semaphore = _semaphores.First();
                observable.OnNext(semaphore);
                observable.OnCompleted();
                return Disposable.Empty;
            })
                .Select(semaphore =>
                {
                    var nextColor = semaphore.CurrentColor == Semaphore.Color.Green
                        ? Semaphore.Color.Red
                        : Semaphore.Color.Green; 

                    return new {semaphore, color = nextColor};
                }).SelectMany(x => x.semaphore.Switch(x.color)).Delay(TimeSpan.FromSeconds(timeDelay)))
                                           ;



        }

        public void Spawn(CharacterView character, Side side)
        {
            var crosswalk = GetCrosswalk(side);
            crosswalk.AddCharacter(character, side);
            character.Current = side;
        }

        public void AddTarget(Target target)
        {
            // The character starts on the lane end facing target.From; unlike Spawn, this does not
            // set character.Current.
            var character = CharacterFactory.GetCharacter(target.Character);
            var crossWalkFrom = GetCrosswalk(target.From);
            crossWalkFrom.AddCharacter(character, target.From);
        }

        void OnDestroy()
        {
            _subscriptions.Dispose();
        }
    }
}
