/*
 * Runs the kitchen tutorial. PrepareScreen builds a fixed one-off level with an apple and a ball
 * as quest items and hands it to the game. Steps then plays five voice lines around two scripted
 * eats, one at a time, and finally hides the dialog.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Kitchen
{
	public class KitchenTutorial : GeneralTutorial
	{
		[SerializeField]
		private string _step1Key = "Kitchen.Tutor1";
		[SerializeField]
		private string _step2Key = "Kitchen.Tutor2";
		[SerializeField]
		private string _step3Key = "Kitchen.Tutor3";
		[SerializeField]
		private string _step4Key = "Kitchen.Tutor4";
		[SerializeField]
		private string _step5Key = "Kitchen.Tutor5";
		
		[SerializeField]
		private KitchenGame _kitchenGame;
		[SerializeField]
		private KitchenItem _apple;
        [SerializeField]
		private KitchenItem _ball;

		protected override void PrepareScreen()
		{
		    this._kitchenGame.TutorialPrepareScreen();
			// These flags are set by hand. When SpecificItems is non-empty, ActiveQuest returns
			// without changing any IsQuest flag.
			_apple.IsQuest = true;
			_ball.IsQuest = true;
			// The level data is created at runtime as a component on a new GameObject instead of
			// coming from the scene's level list.
			var levelData = new GameObject("TutorialLevelData", typeof(KitchenLevelData)).GetComponent<KitchenLevelData>();
			levelData.fruitQuest = true;
			levelData.SpecificItems.Add(_apple);
			levelData.SpecificItems.Add(_ball);
			levelData.edibleInQuest = 1;
			levelData.noEdibleInQuest = 1;
			levelData.hero = KitchenLevelManager.eHero.MASHA;
			levelData.toyQuest = true;
			_kitchenGame.InitRefrigerator(levelData);
		}

		protected override IObservable<Unit> Steps()
		{
		    // Concat subscribes each step only after the previous one completes, so voice lines
		    // and eats run strictly in order.
		    return Observable.Concat(
		            AudioManager.PlayZenriviaVoice(_step1Key),
                    this._kitchenGame.Eat(_apple),
                    
		            AudioManager.PlayZenriviaVoice(_step2Key),

                    AudioManager.PlayZenriviaVoice(_step3Key),

                    this._kitchenGame.Eat(_ball),

                    AudioManager.PlayZenriviaVoice(_step4Key),
		            
		            AudioManager.PlayZenriviaVoice(_step5Key),

		            Observable.Empty<Unit>(Unit.Default)
                        .Delay(TimeSpan.FromSeconds(1))
                        .DoOnSubscribe(() => this._tutorialDialog.Hide()));
		}
	}
}
