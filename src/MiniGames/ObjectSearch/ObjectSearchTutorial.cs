/*
 * Scripts the tutorial as a chain of voice lines played one after another with Concat. Each action
 * starts when its line starts, which is after the previous line has finished: the quest panel
 * appears, then a hint, then the item is taken. The chain ends by hiding the dialog and waiting
 * one second.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.ObjectSearch
{
	public class ObjectSearchTutorial : GeneralTutorial
	{
		[SerializeField]
		private ObjectSearchGame _objectSearch;

		protected override IObservable<Unit> Steps()
		{
			return Observable.Concat(
				AudioManager.PlayZenriviaVoice("Search.Tutorial.1"),
				AudioManager.PlayZenriviaVoice("Search.Tutorial.2")
					.DoOnSubscribe(() => _objectSearch.ShowQuest()),
				AudioManager.PlayZenriviaVoice("Search.Tutorial.3")
					.DoOnSubscribe(() => _objectSearch.DoHint()),
				AudioManager.PlayZenriviaVoice("Search.Tutorial.4")
					.DoOnSubscribe(() => _objectSearch.TakeItem()),
				Observable.Empty<Unit>(Unit.Default)
					.Delay(TimeSpan.FromSeconds(1))
					.DoOnSubscribe(() => _tutorialDialog.Hide()));
		}

		protected override void PrepareScreen()
		{
			_objectSearch.TutorialPrepareScreen();
		}
	}
}
