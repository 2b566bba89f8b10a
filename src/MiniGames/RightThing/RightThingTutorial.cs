/*
 * Plays the RightThing tutorial as one sequential stream. It runs three voice lines, shows the
 * cards after the third, highlights the correct card and pauses. It then plays a fourth voice line
 * and pauses one second. Each step starts only after the previous one completes.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.RightThing
{
	public class RightThingTutorial : GeneralTutorial
	{
		[SerializeField]
		private GameUI _gameUi;

		[SerializeField]
		private RightThingGame _game;

		[SerializeField]
		private float _delayAfterShowCorrect = 2f;

		protected override IObservable<Unit> Steps()
		{
			return Observable.Concat(AudioManager.PlayZenriviaVoice("RightThing.Tutorial.1"), AudioManager.PlayZenriviaVoice("RightThing.Tutorial.2"), AudioManager.PlayZenriviaVoice("RightThing.Tutorial.3").DoOnCompleted(ShowButtons), ChoseLadder(), Observable.Empty<Unit>(Unit.Default).Delay(TimeSpan.FromSeconds(_delayAfterShowCorrect)), AudioManager.PlayZenriviaVoice("RightThing.Tutorial.4"), Observable.Empty<Unit>().Delay(TimeSpan.FromSeconds(1.0)));
		}

		protected override void PrepareScreen()
		{
			_game.TutorialPrepareScreen();
		}

		private IObservable<Unit> ChoseLadder()
		{
			// Completes at once. The highlight runs when Concat subscribes to it, after the third
			// voice line.
			return Observable.Empty<Unit>(Unit.Default).DoOnSubscribe(_gameUi.HightlightCorrect);
		}

		private void ShowButtons()
		{
			_gameUi.ShowGamePlayButtons(state: true);
		}
	}
}
