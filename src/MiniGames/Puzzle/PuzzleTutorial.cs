/*
 * Plays the puzzle tutorial as narrated steps that run one after another, where each voice line
 * runs alongside a puzzle action on the shared PuzzleGame. PrepareScreen hands screen setup to the
 * game, and the last step hides the tutorial dialog.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace MiniGames.Puzzle
{
    public class PuzzleTutorial : GeneralTutorial
    {
        #region Fields

        [SerializeField] private PuzzleGame _puzzleGame;
        [SerializeField] private float _solveAnimationTime = 1f;

        #endregion

        #region Main

        protected override IObservable<Unit> Steps()
        {
            // Concat starts each step only after the one before it completes, and Merge ends a
            // step only when both its voice line and its puzzle action have completed. Construct's
            // result is mapped to Unit so that it matches the voice stream's type for Merge.
            return Observable.Concat(
                AudioManager.PlayZenriviaVoice("Puzzle.Tutorial.1"),
                AudioManager.PlayZenriviaVoice("Puzzle.Tutorial.2").Merge(_puzzleGame.Construct(2, 3).Select(_ => Unit.Default)),
                AudioManager.PlayZenriviaVoice("Puzzle.Tutorial.3").Merge(_puzzleGame.SolveAll(_solveAnimationTime)),
                AudioManager.PlayZenriviaVoice("Puzzle.Tutorial.4").Merge(_puzzleGame.PlayWinScale())
                , Observable.Empty<Unit>().Delay(TimeSpan.FromSeconds(1f)).DoOnSubscribe(() => _tutorialDialog.Hide())
            );
        }
        #endregion

        protected override void PrepareScreen()
        {
            _puzzleGame.TutorialPrepareScreen();
        }
    }
}
