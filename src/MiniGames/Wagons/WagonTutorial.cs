/*
 * Scripts the tutorial as one ordered chain in which each step starts only after the previous one
 * completes. The train rolls in to 0 over the length of its arrival clip, and then two voice lines
 * play. While the third voice line plays, the first passenger is zoomed, moved into its wagon, the
 * queue shifts and the second passenger follows. A final voice line plays together with a nearly
 * full turn of the train, and the dialog is hidden after a one-second delay.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;

namespace MiniGames.Wagons
{
    public class WagonTutorial : GeneralTutorial
    {
        [SerializeField] private WagonGame _wagonGame;

        protected override void PrepareScreen()
        {
            _wagonGame.TutorialPrepareScreen();
        }

        protected override IObservable<Unit> Steps()
        {
            return Observable.Concat(
                _wagonGame.RotateToAngleObservable(0, AudioManager.GetClip(AudioManager.eSound.WAGONS_TUTORIAL_START_COME_TRAIN).length)
                    .DoOnSubscribe(() => AudioManager.PlaySound(AudioManager.eSound.WAGONS_TUTORIAL_START_COME_TRAIN)),

                AudioManager.PlayZenriviaVoice("Trains.Tutorial.1"),
                AudioManager.PlayZenriviaVoice("Trains.Tutorial.2"),

                Observable.Merge(AudioManager.PlayZenriviaVoice("Trains.Tutorial.3"), Observable.CreateSafe<Passenger>(
                    observable =>
                    {
                        // Emits the passenger first in list order, which is the front slot after
                        // SetupPassengers.
                        observable.OnNext(_wagonGame.passengers.First());
                        observable.OnCompleted();
                        return Disposable.Empty;
                    }).Select(x => Observable.Concat(x.ZoomTicker(1f), _wagonGame.MovePassengerToTrain(x),
                        _wagonGame.SelectNextPassenger(1), _wagonGame.MovePassengerToTrain(_wagonGame.passengers[1]))).Switch()),

                AudioManager.PlayZenriviaVoice("Trains.Tutorial.4"),

                Observable.Merge(AudioManager.PlayZenriviaVoice("Trains.Tutorial.5"),
                    _wagonGame.RotateToAngleObservable(-359, 4)
                        .DoOnSubscribe(() => AudioManager.PlaySound(AudioManager.eSound.WAGONS_TUTORIAL_END_LEVEL_TRAIN_RIDE_AROUND, 0, true))),

                Observable.Empty<Unit>(Unit.Default).Delay(TimeSpan.FromSeconds(1)).DoOnSubscribe(() => _tutorialDialog.Hide()));
        }
    }
}
