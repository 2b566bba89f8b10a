/*
 * Tutorial for the profession-help game. PrepareScreen builds the tutorial board through the game.
 * Steps plays two voice lines, then a third together with a DoHint that flies a matching item to
 * its slot, and hides the dialog one second later. Concat starts each part only after the previous
 * one completes.
 */
using UnityEngine;
using System;
using UniRx;

namespace MiniGames.ProfessionalHelp
{
    public class ProffessionalHelpTutorial : GeneralTutorial
    {
        [SerializeField]
        private ProfessionalHelpGame _professionalHelpGame;

        protected override void PrepareScreen ()
        {
            _professionalHelpGame.TutorialPrepareScreen ();      
        }

        protected override IObservable<Unit> Steps ()
        {
            return Observable.Concat (
            AudioManager.PlayZenriviaVoice ("ProfessionalHelp.Tutorial.1"),
            AudioManager.PlayZenriviaVoice ("ProfessionalHelp.Tutorial.2"),
            Observable.Merge (AudioManager.PlayZenriviaVoice ("ProfessionalHelp.Tutorial.3"), _professionalHelpGame.DoHint ()),
            Observable.Empty(Unit.Default).Delay(TimeSpan.FromSeconds(1.0d)).DoOnCompleted (() =>
                                                                                      {
                                                                                          _tutorialDialog.Hide ();
                                                                                      })
            );
        }
    }
}
