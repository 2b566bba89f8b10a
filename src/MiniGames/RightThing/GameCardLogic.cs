/*
 * Tracks progress through a level's stages. Init starts at the first stage. Each MakeChoice either
 * advances CurrentStage, fires Win on the last stage, or leaves the stage unchanged, then reports
 * correctness through ChoiceMade.
 */
using System;
using System.Linq;
using UniRx;

namespace MiniGames.RightThing
{
	public class GameCardLogic
	{
		private ISubject<Unit> _win = new Subject<Unit>();

		private ISubject<bool> _choiceMade = new Subject<bool>();

		private LevelInfo _levelInfo;

		public ReactiveProperty<Stage> CurrentStage = new ReactiveProperty<Stage>();

		public IObservable<Unit> Win => _win;

		public IObservable<bool> ChoiceMade => _choiceMade;

		public void Init(LevelInfo levelInfo)
		{
			_levelInfo = levelInfo;
			CurrentStage.Value = levelInfo.Stages.First();
		}

		public void MakeChoice(Choice choice)
		{
			if (choice.IsCorrect)
			{
				if (CurrentStage.Value == _levelInfo.Stages.Last())
				{
					_win.OnNext(Unit.Default);
				}
				else
				{
					// Finds the current stage by reference. With three stages, a correct choice on
					// stage 0 gives index 1.
					int index = _levelInfo.Stages.ToList().IndexOf(CurrentStage.Value) + 1;
					CurrentStage.Value = _levelInfo.Stages[index];
				}
			}
			// Fires for both correct and wrong choices, after any stage change or Win.
			_choiceMade.OnNext(choice.IsCorrect);
		}
	}
}
