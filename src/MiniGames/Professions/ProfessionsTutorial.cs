/*
 * Runs the professions tutorial. PrepareScreen gives two professionals and the drag item their
 * tutorial names. Steps then plays four voice lines in order. During the third line the drag item
 * goes first to professional 0, then is re-initialised with the second item name and goes to
 * professional 1. The tutorial ends with the dialog hidden.
 */
using System;
using System.Linq;
using UniRx;
using UnityEngine;

namespace MiniGames.Professions {
    public class ProfessionsTutorial : GeneralTutorial {
        [SerializeField]
        private ProfessionsGame _professionsGame;
        public string tutorialProfName1 = "Povar";
        public string tutorialProfName2 = "Doktor";
        public string tutorialItemName1 = "kastrulya";
        public string tutorialItemName2 = "shpric";
        /// <summary>
        /// Concat starts each part only after the previous one completes. The third part is a
        /// Merge, so it completes once both voice 3 and the two-second timer have finished.
        /// </summary>
        protected override IObservable<Unit> Steps() {
            return Observable.Concat(AudioManager.PlayZenriviaVoice("Professions.Tutorial.1"),
                   AudioManager.PlayZenriviaVoice("Professions.Tutorial.2"),
                   Observable.Merge(AudioManager.PlayZenriviaVoice("Professions.Tutorial.3")
                       .DoOnSubscribe(() => {
                           _professionsGame.professionals[0].AddItem(_professionsGame.dragDropItem, 0.35f);
                           _professionsGame.professionals[0].MoveItem(_professionsGame.dragDropItem, 0.35f).Subscribe().AddTo(gameObject);
                           _professionsGame.dragDropItem.gameObject.SetActive(false);
                       }), Observable.Empty<Unit>().Delay(TimeSpan.FromSeconds(2)).DoOnCompleted(() => {
                           _professionsGame.dragDropItem.Init(tutorialItemName2);
                           _professionsGame.professionals[1].AddItem(_professionsGame.dragDropItem, 0.35f);
                           _professionsGame.professionals[1].MoveItem(_professionsGame.dragDropItem, 0.35f).Subscribe().AddTo(gameObject);
                           _professionsGame.dragDropItem.gameObject.SetActive(false);
                       })),
                   AudioManager.PlayZenriviaVoice("Professions.Tutorial.4"),
                   Observable.Empty<Unit>(Unit.Default).Delay(TimeSpan.FromSeconds(1)).DoOnSubscribe(() => { _tutorialDialog.Hide(); }));
        }

        protected override void PrepareScreen() {
            _professionsGame.professionals[0].Init(1, tutorialProfName1);
            _professionsGame.professionals[1].Init(1, tutorialProfName2);
            _professionsGame.dragDropItem.Init(tutorialItemName1);
            _professionsGame.TutorialPrepareScreen();
        }
    }
}
