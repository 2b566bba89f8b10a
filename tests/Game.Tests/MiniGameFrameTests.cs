/*
 * Drives the Memory minigame through the frame that every minigame shares. Each test boots the
 * program with Play.Boot, loads a level and advances simulated time with Host.Run or
 * Host.RunUntil. It clicks UI buttons by name, then checks the dialogs, Time.timeScale, CoreData
 * and the save that Play.Saved reads back. Boot marks every tutorial complete unless told
 * otherwise, so only the first two tests meet the tutorial. Progress is seeded through
 * CoreData.Instance.SetLevelStatus before loading.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The frame every minigame shares (tutorial, hint, win, sticker, leaving), shown on Memory.</summary>
public class MiniGameFrameTests : GameTest
{
    /// <summary>
    /// Looked up on each access through Play.UI, which searches the scene, so it follows the
    /// MiniGameUI of whichever minigame scene is loaded at the time.
    /// </summary>
    private static MiniGames.MiniGameTopPanel Panel { get { return Play.UI.MiniGameTopPanel; } }

    /// <summary>
    /// Passing true also finds the dialog while its object is inactive, which the tests need in
    /// order to assert that activeSelf is false.
    /// </summary>
    private static TutorialDialog Tutorial { get { return Play.UI.GetComponentInChildren<TutorialDialog>(true); } }

    [Fact]
    public void FirstPlayRunsTheTutorialThenStartsTheGame()
    {
        // With tutorialsDone false, Boot leaves the tutorials unmarked, so loading Memory shows
        // its tutorial before the game.
        Play.Boot(tutorialsDone: false);
        MemoryTests.Load(0);
        Host.Run(3f);
        Assert.True(Tutorial.gameObject.activeSelf);
        Assert.False(Panel.IsActive);
        // The top panel turns active only once the tutorial has run out; 30 seconds of simulated
        // time is the allowance for the whole tutorial.
        Assert.True(Host.RunUntil(() => Panel.IsActive, 30f));
        Assert.False(Tutorial.gameObject.activeSelf);
        Assert.True(Play.Saved().bMemoryTutorialComplete);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheTutorialCanBeSkippedAndReplayed()
    {
        Play.Boot(tutorialsDone: false);
        MemoryTests.Load(0);
        Host.Run(2f);
        Play.Click("Tap To Skip");
        Host.Run(1f);
        // The skip dialog pauses the game by setting Time.timeScale to 0; declining restores it to
        // 1 and leaves the tutorial playing.
        Assert.Equal(0f, Time.timeScale);
        Play.Click("Button No");
        Host.Run(0.5f);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Tutorial.gameObject.activeSelf);
        Play.Click("Tap To Skip");
        Host.Run(1f);
        // Confirming the skip ends the tutorial at once, so the panel must appear within 3 seconds
        // and Memory counts as tutored.
        Play.Click("Button Yes");
        Assert.True(Host.RunUntil(() => Panel.IsActive, 3f));
        Assert.True(CoreData.Instance.IsTutorialComplete(CoreData.eMiniGame.MEMORY));

        // The top panel's tutorial button replays the tutorial even though it is already marked
        // complete.
        Play.Click("Button Tutorial");
        Host.Run(1f);
        Assert.True(Tutorial.gameObject.activeSelf);
        Assert.False(Panel.IsActive);
        Assert.True(Host.RunUntil(() => Panel.IsActive, 30f));
    }

    [Fact]
    public void IdleBringsTheHintWhoseHelpMarksTheLevel()
    {
        Play.Boot();
        // Levels 0 to 8 are marked won without help, so level 9 is playable with nine clean wins
        // behind it.
        for (int level = 0; level < 9; level++)
            CoreData.Instance.SetLevelStatus(CoreData.eMiniGame.MEMORY, level, CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP);
        var game = MemoryTests.Load(9);
        var hint = Play.UI.HintDialog;
        // No hint has shown after 18 idle seconds but one shows within the next 3, so the idle
        // delay lies between 18 and 21 seconds.
        Host.Run(18f);
        Assert.False(hint.gameObject.activeSelf);
        Assert.True(Host.RunUntil(() => hint.gameObject.activeSelf, 3f));
        Host.Run(1f);
        Assert.Equal(0f, Time.timeScale);
        Play.Click("Button No");
        Host.Run(1f);
        Assert.False(hint.gameObject.activeSelf);
        Assert.Equal(1f, Time.timeScale);

        // Declining restarts the idle wait, so the hint returns within another 21 seconds.
        Assert.True(Host.RunUntil(() => hint.gameObject.activeSelf, 21f));
        Host.Run(1f);
        Play.Click("Button Yes");
        Host.Run(2f);
        // Accepting the hint opens a pair of cards, seen as two entries in the private
        // _openedCards list.
        Assert.Equal(2, Get<List<GameObject>>(game, "_openedCards").Count);
        MemoryTests.MatchAll(game);
        Assert.True(Play.UntilWon(5f));
        // Because the hint was taken, level 9 is saved as complete with help and sticker 3 is not
        // won, unlike the ten clean wins of the last test.
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITH_HELP, Play.Saved().memoryLevelStatuses[9]);
        Assert.False(CoreData.Instance.IsStickerWon(3));

        // The statistics, sent every 35 s, report the win as helped.
        Newtonsoft.Json.Linq.JToken complete = null;
        // Polls every batch the server has received for the first COMPLETE_GAME entry. The
        // assignment inside the lambda keeps that entry for the check below, and 40 seconds covers
        // one 35 second send.
        Assert.True(Host.RunUntil(() => (complete = Server.StatisticsBatches.SelectMany(b => b["entries"])
            .FirstOrDefault(e => (string)e["type"] == "COMPLETE_GAME")) != null, 40f));
        Assert.Equal(1, (int)complete["data"]["useHint"]);
    }

    [Fact]
    public void TheWinDialogPlaysNextRestartsAndGoesBack()
    {
        Play.Boot();
        // Starting at level 28 lets Play Next lead to 29, and after a win on 29 the dialog offers
        // no Play Next button.
        var game = MemoryTests.Load(28);
        MemoryTests.MatchAll(game);
        Assert.True(Play.UntilWon(5f));
        Play.Click("Button Play Next");
        Assert.True(Host.RunUntil(() => Panel.IsActive, 5f));
        Assert.Equal(29, CoreData.Instance.nActiveLevel);

        // The game component from the first load is still the one playing after Play Next.
        MemoryTests.MatchAll(game);
        Assert.True(Play.UntilWon(5f));
        Assert.DoesNotContain(Play.UI.GetComponentsInChildren<UIButton>(), b => b.transform.parent.name == "Button Play Next");
        Play.Click("Button Restart");
        Assert.True(Host.RunUntil(() => Panel.IsActive, 5f));
        // Restart replays the same level with no cards left open.
        Assert.Empty(Get<List<GameObject>>(game, "_openedCards"));

        MemoryTests.MatchAll(game);
        Assert.True(Play.UntilWon(5f));
        Play.Click("Button Back");
        // Back records the Memory level select as the main menu's start window before the scene
        // change has finished.
        Assert.Equal(MainMenu.eWindow.MEMORY_LEVEL_SELECT, CoreData.Instance.mainMenuStartWindow);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10f));
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP, Play.Saved().memoryLevelStatuses[29]);
    }

    [Fact]
    public void TheMenuButtonLeavesForTheLevelSelect()
    {
        Play.Boot();
        MemoryTests.Load(0);
        // Like Back in the win dialog, the menu button sets the start window at once.
        Play.Click("Button Menu");
        Assert.Equal(MainMenu.eWindow.MEMORY_LEVEL_SELECT, CoreData.Instance.mainMenuStartWindow);
        Assert.Empty(Host.Errors);
        // The example's main menu holds no level select window, so the menu itself is not checked.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10f));
    }

    [Fact]
    public void TenLevelsWithoutHelpWinTheBlocksSticker()
    {
        Play.Boot();
        for (int level = 0; level < 9; level++)
            CoreData.Instance.SetLevelStatus(CoreData.eMiniGame.MEMORY, level, CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP);
        MemoryTests.MatchAll(MemoryTests.Load(9));
        Assert.True(Play.UntilWon(5f));
        var window = Object.FindObjectOfType<WinStickerWindow>();
        Assert.True(CoreData.Instance.IsStickerWon(3));
        Assert.Contains(3, Play.Saved().numWonStickers);
        Assert.Equal("4_0", window.spriteSticker.spriteName);
        var close = window.transform.Find("Button Close").gameObject;
        // The first Close click leaves the window open with its back at full scale; only the
        // second closes it, with the back at half scale.
        Ngui.Click(close);
        Host.Run(1.5f);
        Assert.True(window.gameObject.activeSelf);
        Assert.Equal(Vector3.one, window.mTransformBack.localScale);
        Ngui.Click(close);
        Host.Run(1.5f);
        Assert.False(window.gameObject.activeSelf);
        Assert.Equal(Vector3.one / 2, window.mTransformBack.localScale);
        Assert.Empty(Host.Errors);
    }
}
