/*
 * Runs easy-mode missions step by step. Each step spawns its targets, and the player finishes it
 * by clicking a crosswalk to walk everyone across or, for a step with no targets, by turning a
 * named crosswalk's car light red. After the last step, Win emits false and completes. The
 * handlers share the current mission, step and field, plus two markers that allow one crossing and
 * one red-light wait at a time.
 */
using System; 
using System.Linq;
using UniRx;

namespace MiniGames.Crosswalk
{
    public class EasyGamePlayController : GamePlayController
    {
        Mission currentMission;
        MissionStep currentMissionStep;
        GameField currentGameField;

        /// <summary>
        /// Non-null while a crossing is in progress; it blocks further crosswalk clicks until
        /// CheckStepCondition resets it.
        /// </summary>
        IDisposable _movingCharacters;
        IDisposable _waitingForRed;

        protected override void OnCrosswalkClicked(CrosswalkInstance crosswalkInstance)
        {
            // A crossing starts only when cars face red, walkers face green, no car is on this
            // crosswalk, nothing is already crossing, and the step has targets.
            if (crosswalkInstance.CarSemaphore.IsFobidden &&
                !crosswalkInstance.PedastrialSemaphore.IsFobidden &&
                !currentGameField.GetCarsManager().isCarsOnCrossWalk(crosswalkInstance) &&
                _movingCharacters == null && currentMissionStep.Targets.Any())
            {
                // Marked busy before subscribing: a move with nothing to do completes at once and
                // clears the mark in CheckStepCondition.
                _movingCharacters = Disposable.Empty;
                crosswalkInstance.MoveAllCharacters().DoOnCompleted(CheckStepCondition).Subscribe();
            }
        }

        /// <summary>
        /// A step with no targets is finished by turning the named crosswalk's car light red; only
        /// the first red after the last click advances the mission, once.
        /// </summary>
        protected override void OnSemaphoreClicked(Semaphore semaphore)
        {
            if (!currentMissionStep.Targets.Any())
            {
                // GetCrosswalk returns null when no crosswalk uses that side, so the step's side
                // must match one.
                var crosswalk = currentGameField.GetCrosswalk(currentMissionStep.CrosswalkSemaphoreToRed);
                if (_waitingForRed != null)
                {
                    _waitingForRed.Dispose();
                }
                // The wait is tied to the clicked semaphore's GameObject, so destroying that
                // object also cancels it.
                _waitingForRed = crosswalk.CarSemaphore
                    .CurrentColorChanged.First(x => x == Semaphore.Color.Red)
                    .DoOnCompleted(ChangeMissionState)
                    .Subscribe()
                    .AddTo(semaphore.gameObject);
            }
        }

        void CheckStepCondition()
        {
            _movingCharacters = null;
            // Advances only when every character on every crosswalk has IsMoved set; otherwise the
            // step waits for another click.
            if (currentGameField.CrossWalks.SelectMany(x => x.Characters).Any(x => !x.IsMoved))
                return;

            ChangeMissionState();
        }

        void ChangeMissionState()
        {
            // Compared by reference with the final list entry; if the same step object also
            // appears earlier, the mission ends at that earlier point.
            if (ReferenceEquals(currentMissionStep, currentMission.Steps.Last()))
            {
                LoadNextMission();
                return;
            }

            // Example: with three steps and the current one at index 0, IndexOf gives 0 and
            // ElementAt(1) loads the second step.
            currentMissionStep = currentMission.Steps.ElementAt(currentMission.Steps.IndexOf(currentMissionStep) + 1);

            LoadStep(currentMissionStep);
            
            
        }

        void LoadStep(MissionStep step)
        {
            // Targets are added only after every crosswalk's clear has completed, one frame after
            // destruction, so the freed lanes can take characters again.
            currentGameField.CrossWalks.Select(x => x.ClearCharacters()).Merge()
                .DoOnCompleted(() =>
                {
                    foreach (var target in step.Targets)
                    {
                        currentGameField.AddTarget(target);
                    }
                }).Subscribe();
        }

        void LoadNextMission()
        {
            // Emits false and then completes, so subscribers get exactly one value.
            _win.OnNext(false);
            _win.OnCompleted();
        }

        protected override void InitGameplay(Mission mission, GameField gameField)
        {
            currentMission = mission;
            // First throws if the mission has no steps.
            currentMissionStep = currentMission.Steps.First();
            currentGameField = gameField;
            LoadStep(currentMissionStep);
        }
    }
}
