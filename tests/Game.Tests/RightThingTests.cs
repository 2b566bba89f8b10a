/*
 * Tests for the Right Thing mini-game. Load hands Play.MiniGame a callback that builds level data
 * for all CoreData.NUM_LEVELS levels, a canvas with three cards under a GameUI, the game and its
 * tutorial, linked through private fields with Set. Cards sorts the card components by object name
 * so that indexes 0 to 2 match "Card 0" to "Card 2". Choose clicks one card and waits half a
 * second for the game to react.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGames.RightThing;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RightThingTests : GameTest
{
    /// <summary>
    /// The Right Thing scene: the level data (a background and two stages of three choices per
    /// level, the right one second, then third), the game UI with three cards, the game, its tutorial.
    /// </summary>
    private static RightThingGame Load(int level)
    {
        return Play.MiniGame<RightThingGame>(CoreData.eMiniGame.RightThing, level, () =>
        {
            var background = Host.Prefab("Background");
            var levels = Enumerable.Range(0, CoreData.NUM_LEVELS).Select(l => new LevelInfo
            {
                MainBackgroundPrefab = background,
                Stages = Enumerable.Range(1, 2).Select(s => new Stage
                {
                    Choices = Enumerable.Range(0, 3).Select(c => new Choice { Text = "stage " + s + " card " + c, IsCorrect = c == s }).ToArray()
                }).ToArray()
            }).ToArray();
            var data = new GameObject("GameData").AddComponent<GameData>().Set("LevelInfo", levels);
            var factory = new GameObject("LevelInfoFactory").AddComponent<LevelInfoFactory>().Set("_gameData", data);
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<Canvas>();
            var cards = Enumerable.Range(0, 3).Select(c =>
            {
                var card = Scenes.Child(canvas, "Card " + c);
                return card.AddComponent<GameCardUI>().Set("_image", card.AddComponent<Image>())
                    .Set("_text", Scenes.Child(card, "Text").AddComponent<Text>()).Set("_animator", card.AddComponent<Animator>());
            }).ToArray();
            var ui = canvas.AddComponent<GameUI>().Set("_background", Scenes.Child(canvas, "Background").transform).Set("_buttons", cards);
            var game = new GameObject("RightThingGame").AddComponent<RightThingGame>()
                .Set("_levelInfoFactory", factory).Set("_gameData", data).Set("_gameUi", ui);
            new GameObject("RightThingTutorial").AddComponent<RightThingTutorial>().Set("_gameUi", ui).Set("_game", game);
        });
    }

    /// <summary>
    /// Sorting by name fixes the card order regardless of the order FindObjectsOfType returns.
    /// </summary>
    private static GameCardUI[] Cards { get { return Object.FindObjectsOfType<GameCardUI>().OrderBy(c => c.name).ToArray(); } }

    private static void Choose(int card)
    {
        Pointer.Click(Cards[card].gameObject);
        Host.Run(0.5f);
    }

    [Fact]
    public void ChoosingTheRightCardOfEveryStageWinsTheLevel()
    {
        Play.Boot();
        Load(0);
        // Card 0 is wrong in stage 1. The card text still reads stage 1 afterwards, so a wrong
        // choice does not advance.
        Choose(0);
        Assert.Equal("stage 1 card 0", Get<Text>(Cards[0], "_text").text);
        // Card 1 is right in stage 1 and brings stage 2 text. Card 2 then finishes the last stage.
        Choose(1);
        Assert.Equal("stage 2 card 0", Get<Text>(Cards[0], "_text").text);
        Choose(2);
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.RightThing, saved: d => d.rightThingLevelStatuses);
    }

    [Fact]
    public void TheThirdWrongCardBringsTheHintThatMarksTheRightOne()
    {
        Play.Boot();
        Load(0);
        for (int mistake = 0; mistake < 3; mistake++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            // mistake % 2 * 2 gives 0, 2, 0, all wrong in stage 1, so three mistakes pile up
            // without advancing.
            Choose(mistake % 2 * 2);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        Play.Click("Button Yes");
        Host.Run(1f);
        // Host.Triggers lists the triggers set on each card's Animator. Only card 1, the right
        // card of stage 1, must end on Correct.
        var last = Cards.Select(c => Host.Triggers(c.GetComponent<Animator>()).Last()).ToArray();
        Assert.Equal(new[] { "Default", "Correct", "Default" }, last);
    }
}
