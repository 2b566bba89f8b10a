/*
 * Scripts the memory tutorial as one observable sequence of voice lines, with card animations and
 * automatic pair reveals tied to particular lines. PrepareScreen deals the tutorial layout through
 * MemoryGame.
 */
using System;
using UniRx;
using UnityEngine;

public class MemoryTutorial : GeneralTutorial
{
    [SerializeField]
    private MiniGames.Memory.MemoryGame _memoryGame;

    #region Concrete

    protected override void PrepareScreen()
    {
        _memoryGame.TutorialPrepareScreen();
    }

    protected override IObservable<Unit> Steps()
    {
        // Concat starts each step only after the previous one completes, and DoOnSubscribe fires
        // as a step starts. The fourth step merges a voice line with two OpenTwoCards reveals,
        // each after a 0.5 s pause, and ends when both are done. The last step hides the dialog
        // and completes 1 s later.
        return Observable.Concat(
            AudioManager.PlayZenriviaVoice("Memory.Tutorial.1")
            , AudioManager.PlayZenriviaVoice("Memory.Tutorial.2").DoOnSubscribe(()=>
            {
                // Plays card_down on every dealt card as the second line begins; each card needs
                // an Animation component.
                foreach (var o in _memoryGame.Cards)
                {
                    o.GetComponent<Animation>().Play("card_down");
                }

            })
            ,  AudioManager.PlayZenriviaVoice("Memory.Tutorial.3").DoOnSubscribe(() =>
            {
                foreach (var o in _memoryGame.Cards)
                {
                    o.GetComponent<Animation>().Play("card_wrong");
                }

            })
            , Observable.Merge(
            AudioManager.PlayZenriviaVoice("Memory.Tutorial.4")
            , Observable.Concat(
                    Observable.Empty<Unit>().Delay(System.TimeSpan.FromSeconds(0.5))
                    , _memoryGame.OpenTwoCards().Select(_ => Unit.Default)
                    , Observable.Empty<Unit>().Delay(System.TimeSpan.FromSeconds(0.5))
                    , _memoryGame.OpenTwoCards().Select(_ => Unit.Default)
                ))
            , AudioManager.PlayZenriviaVoice("Memory.Tutorial.5")
            , AudioManager.PlayZenriviaVoice("Memory.Tutorial.6")
            , Observable.Empty<Unit>(Unit.Default)
                .Delay(System.TimeSpan.FromSeconds(1))
                .DoOnSubscribe(() => _tutorialDialog.Hide())
        );
    }

    #endregion
}
