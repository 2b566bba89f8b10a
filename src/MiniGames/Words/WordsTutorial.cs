/*
 * Plays the tutorial voice clips in order. The second clip plays alongside the letter fall and the
 * third alongside the solution demo. After the last clip, the dialog is hidden and the chain ends
 * 1 s later. The word is read through Observable.Start on the main thread only at subscription
 * time, after PrepareScreen has built it.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Words
{
	public class WordsTutorial : GeneralTutorial
	{
		[SerializeField] 
		private WordsGame _game;
		
		protected override IObservable<Unit> Steps()
		{
			return 
				AudioManager.PlayZenriviaVoice("Puzzle.Tutorial.1")
					.Concat(AudioManager
						.PlayZenriviaVoice("Trains.Tutorial.2")
						.Merge(Observable.Start(() => _game.Word, Scheduler.MainThread)
							.Select(word => _game.ShowLetterFall(word))
							.Switch()))
					.Concat(AudioManager
						.PlayZenriviaVoice("Trains.Tutorial.3")
						.Merge(Observable.Start(() => _game.Word, Scheduler.MainThread)
							.Select(word => _game.ShowSolution(word))
							.Switch()))
					.Concat(AudioManager.PlayZenriviaVoice("Maze.Tutorial.4"))
					.Concat(Observable.Empty<Unit>(Unit.Default)
						.Delay(TimeSpan.FromSeconds(1.0))
						.DoOnSubscribe(() => _tutorialDialog.Hide()));
		}

		protected override void PrepareScreen()
		{
			_game.TutorialPrepareScreen();
		}
	}
}
