/*
 * Scripts the maze tutorial as voice lines followed by a demonstration in which MazeGame finds a
 * path, shows it and moves the character along it before the dialog is hidden.
 */
namespace MiniGames.Maze
{
    using System;
    using UniRx;
    using UnityEngine;

    public class MazeTutorial : GeneralTutorial
    {
        [SerializeField]
        private MazeGame _mazeGame;

        #region Concrete

        protected override IObservable<Unit> Steps()
        {
            // Steps run one after another. The fourth line starts with the path shown, and the
            // next step finds and shows the path again on the main thread, completing only when
            // MoveCharacterByPath does. The outer DoOnSubscribe calls FindPath once when the whole
            // sequence is subscribed and discards the result.
            return Observable.Concat(
                AudioManager.PlayZenriviaVoice("Maze.Tutorial.1")
                , AudioManager.PlayZenriviaVoice("Maze.Tutorial.2")
                , AudioManager.PlayZenriviaVoice("Maze.Tutorial.3")
                , AudioManager.PlayZenriviaVoice("Maze.Tutorial.4")
                    .DoOnSubscribe(() =>
                    {
                        var path = _mazeGame.FindPath();
                        _mazeGame.ShowPath(path);
                    })
                , Observable
                    .Start(() =>
                    {
                        var path = _mazeGame.FindPath();
                        _mazeGame.ShowPath(path);
                        return path;
                    }, Scheduler.MainThread)
                    .SelectMany(path => _mazeGame.MoveCharacterByPath(path))

                , AudioManager.PlayZenriviaVoice("Maze.Tutorial.5")
                , Observable
                    .Empty<Unit>(Unit.Default)
                    .Delay(TimeSpan.FromSeconds(1))
                    .DoOnSubscribe(() => _tutorialDialog.Hide()))
                .DoOnSubscribe(() => _mazeGame.FindPath());
        }

        protected override void PrepareScreen()
        {
            _mazeGame.TutorialPrepareScreen();
        }

        #endregion
    }
}
