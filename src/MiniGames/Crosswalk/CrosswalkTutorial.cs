/*
 * Tutorial that has no steps of its own and hands screen preparation to the game's
 * TutorialPrepareScreen.
 */
using System;
using UniRx;
using UnityEngine;

namespace MiniGames.Crosswalk
{
    public class CrosswalkTutorial : GeneralTutorial
    {
        [SerializeField] CrosswalkGame _game;

        protected override IObservable<Unit> Steps()
        {
            return Observable.Empty<Unit>();
        }

        protected override void PrepareScreen()
        {
            _game.TutorialPrepareScreen();
        }
    }
}
