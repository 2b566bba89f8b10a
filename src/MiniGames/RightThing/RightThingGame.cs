/*
 * Runs the RightThing mini game by wiring GameCardLogic to GameUI through the MiniGame base hooks.
 * Tutorial setup loads level 0 and shows its first stage with the cards hidden. Starting a game
 * clears old subscriptions and loads the current level. It then routes card clicks into the logic,
 * stage changes into the UI, choice results into the timer and mistake counters, and Win into
 * ShowWin. Hints highlight the correct card.
 */
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.RightThing
{
	public class RightThingGame : MiniGame
	{
		[SerializeField]
		private LevelInfoFactory _levelInfoFactory;

		[SerializeField]
		private GameData _gameData;

		[SerializeField]
		private GameUI _gameUi;

		private GameCardLogic _gameCardLogic = new GameCardLogic();

		public LevelInfo CurrentLevelInfo { get; set; }

		protected override CoreData.eMiniGame ActiveMiniGame => CoreData.eMiniGame.RightThing;

		public LevelInfoFactory GetLevelInfoFactory()
		{
			return _levelInfoFactory;
		}

		private void OnChosen(Choice choice)
		{
			_gameCardLogic.MakeChoice(choice);
		}

		private void OnStageChanged(Stage stage)
		{
			_gameUi.Init(CurrentLevelInfo.MainBackgroundPrefab, stage.Choices);
		}

		protected override void OnTutorialPrepareScreen()
		{
			CurrentLevelInfo = _levelInfoFactory.GetLevelInfo(0);
			_gameCardLogic.Init(CurrentLevelInfo);
			_gameUi.Init(CurrentLevelInfo.MainBackgroundPrefab, CurrentLevelInfo.Stages.First().Choices);
			_gameUi.ShowGamePlayButtons(state: false);
		}

		protected override void OnStartGame()
		{
			_gameUi.ShowGamePlayButtons(state: true);
			// Clearing first keeps a restart from stacking a second set of handlers on the same
			// streams.
			_subscriptions.Clear();
			CurrentLevelInfo = _levelInfoFactory.GetLevelInfo(CurrentLevel);
			_gameCardLogic.Init(CurrentLevelInfo);
			// ReactiveProperty replays its current value on subscribe, so the first stage is drawn
			// here right away.
			_gameCardLogic.CurrentStage.Subscribe(OnStageChanged).AddTo(_subscriptions);
			_gameCardLogic.ChoiceMade.Subscribe(delegate(bool isCorrect)
			{
				if (isCorrect)
				{
					ResetTimer();
					ResetMistakes();
				}
				else
				{
					MakeMistake();
				}
			}).AddTo(_subscriptions);
			_gameUi.Chosen.Subscribe(OnChosen).AddTo(_subscriptions);
			_gameCardLogic.Win.Subscribe(_ => ShowWin()).AddTo(_subscriptions);
		}

		protected override void OnApplyHint()
		{
			_gameUi.HightlightCorrect();
		}
	}
}
