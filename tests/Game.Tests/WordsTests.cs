/*
 * Tests for the Words mini-game. Start builds a pixel-sized overlay canvas and a letter prefab,
 * wires the factories, panels and screens into WordsGame through Set, and then runs five seconds
 * so the falling letters settle in the tray. The tests move letters with Pointer.Drag between the
 * screen positions of a letter and a slot. They read private state such as _mistakesMade and a
 * letter's background through Get. Slot looks up a place in the word panel by its target letter,
 * so it depends on the panel having been filled for the current word.
 */
using System.Linq;
using MiniGames;
using MiniGames.Words;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class WordsTests : GameTest
{
    /// <summary>
    /// The scene: an overlay canvas (screen pixels) with the letter sprites, the word panel's six
    /// slots, the tray, the intro, game and win screens, and the game with its factories, its
    /// config (level 0: "Cat", falling letters) and a letter prefab. Runs until the letters have
    /// fallen into the tray.
    /// </summary>
    private static WordsGame Start(string text = "Cat")
    {
        Play.Boot();
        // The letter prefab is made before the scene callback: a background Image and a child
        // "Image" that the Letter component receives as its two private images.
        var prefab = Host.Prefab("Letter", go =>
        {
            var background = go.AddComponent<Image>();
            go.AddComponent<Letter>().Set("_background", background).Set("_targetImage", Ui(go, "Image").AddComponent<Image>());
        }).GetComponent<Letter>();
        var game = Play.MiniGame<WordsGame>(CoreData.eMiniGame.Words, 0, () =>
        {
            var canvas = Ui(null, "Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            var rect = (RectTransform)canvas.transform;
            // The canvas is 1280 × 800 and centred at (640, 400), so its lower-left corner is at
            // the origin and canvas units are screen pixels.
            rect.sizeDelta = new Vector2(1280f, 800f);
            rect.position = new Vector3(640f, 400f);
            var config = canvas.AddComponent<WordResourceConfig>();
            // Sprites exist only for a, b, c and t, which cover the words used here: "Cat" and
            // "tat".
            config.Letters = "abct".Select(c => new WordResourceConfig.LetterSpritePair { Character = c, Sprite = Resources.Load<Sprite>("Letters/" + c) }).ToList();

            var game = new GameObject("WordsGame").AddComponent<WordsGame>();
            var letters = game.gameObject.AddComponent<LetterFactory>();
            letters.Prefab = prefab;
            letters.WordResourceConfig = config;
            var levels = game.gameObject.AddComponent<WordGameConfig>();
            // There is a single level, with the given word and letters that fall.
            levels.LevelWords = new[] { new WordGameLevel { Word = text, Type = WordGameLevel.GameType.Fall } };

            var word = Ui(canvas, "Word Panel").AddComponent<WordPanel>();
            word.Places = Enumerable.Range(0, 6).Select(i =>
            {
                var go = Ui(word.gameObject, "Place " + i);
                // Places are 150 px apart, from x = -375 for place 0 to x = 375 for place 5, all
                // at y = 200. On screen that is x from 265 to 1015 at y = 600.
                go.transform.localPosition = new Vector3(150f * i - 375f, 200f);
                var place = go.AddComponent<LetterPlace>();
                place.TargetImage = go.AddComponent<Image>();
                place.Transform = (RectTransform)Ui(go, "Holder").transform;
                return place;
            }).ToList();
            var tray = Ui(canvas, "Tray");
            // The tray sits 250 px below the canvas centre.
            tray.transform.localPosition = new Vector3(0f, -250f);

            var bubble = Ui(canvas, "Bubble");
            game.Set("_wordGameConfig", levels)
                .Set("_wordFactory", game.gameObject.AddComponent<WordFactory>().Set("_letterFactory", letters))
                .Set("_wordMover", game.gameObject.AddComponent<LetterMover>().Set("_game", game))
                .Set("_letterPanel", tray.AddComponent<UnusedLetterPanel>().Set("_targetTransform", (RectTransform)Ui(tray, "Slots").transform))
                .Set("_wordPanel", word)
                .Set("_intro", Screen<AlphaScreen>(canvas, "Intro"))
                .Set("_game", Screen<GameScreen>(canvas, "Game").Set("_questPictureBubble", bubble).Set("_questPicture", Ui(bubble, "Picture").AddComponent<Image>()))
                .Set("_win", Screen<AlphaScreen>(canvas, "Win"));
            new GameObject("WordsTutorial").AddComponent<WordsTutorial>().Set("_game", game);
        });
        // Five seconds lets every letter finish falling into the tray before the tests start.
        Host.Run(5f);
        return game;
    }

    private static GameObject Ui(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        // With worldPositionStays false, the child keeps its local values under the new parent.
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static T Screen<T>(GameObject canvas, string name) where T : AlphaScreen
    {
        var go = Ui(canvas, name);
        return go.AddComponent<T>().Set("_canvasGroup", go.AddComponent<CanvasGroup>());
    }

    private static LetterPlace Slot(char character)
    {
        // First throws if no place awaits the letter. For a repeated letter it returns the first
        // matching place.
        return Object.FindObjectOfType<WordPanel>().Places.First(p => p.TargetLetter == character);
    }

    /// <summary>Drags the letter from where it is to the slot, as a finger does.</summary>
    private static void Drop(Letter letter, LetterPlace place)
    {
        Pointer.Drag(letter.gameObject, Pointer.ScreenPosition(letter.gameObject), Pointer.ScreenPosition(place.gameObject));
    }

    [Fact]
    public void DraggingEveryLetterIntoItsSlotWinsTheLevel()
    {
        var game = Start();
        var letters = game.Word.Letters;
        // The word "Cat" is expected to come out as the lowercase letters c, a, t.
        Assert.Equal("cat", new string(letters.Select(l => l.Character).ToArray()));
        var tray = Object.FindObjectOfType<UnusedLetterPanel>().transform;
        Assert.All(letters, l => Assert.True(l.transform.IsChildOf(tray)));

        // Dropping 'c' on the 'a' place is a wrong drop.
        Drop(letters[0], Slot('a'));
        Host.Run(0.1f);
        // A wrong drop tints the background away from white and counts one mistake. Within 1.5
        // seconds the letter is back in the tray, and no letter counts as correct.
        Assert.NotEqual(Color.white, Get<Image>(letters[0], "_background").color);
        Assert.Equal(1, Get<int>(game, "_mistakesMade"));
        Host.Run(1.5f);
        Assert.True(letters[0].transform.IsChildOf(tray));
        Assert.Empty(game.Word.CorrectLetters);

        foreach (var letter in letters)
        {
            Drop(letter, Slot(letter.Character));
            Host.Run(0.5f);
            Assert.True(letter.transform.IsChildOf(Slot(letter.Character).transform));
        }
        Assert.True(Play.UntilWon(10f));
        Play.AssertWon(CoreData.eMiniGame.Words);
    }

    [Fact]
    public void TheThirdMistakeBringsTheHintThatPlacesALetter()
    {
        var game = Start();
        var letter = game.Word.Letters[0];
        for (int i = 0; i < 3; i++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            // (1200, 700) is to the right of and above the last place's centre at (1015, 600), so
            // this drop lands on no place.
            Pointer.Drag(letter.gameObject, Pointer.ScreenPosition(letter.gameObject), new Vector2(1200f, 700f));
            Host.Run(0.1f);
            // A drop that misses every place leaves the background white, yet the third such drop
            // still brings the hint.
            Assert.Equal(Color.white, Get<Image>(letter, "_background").color);
            Host.Run(1.5f);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // Accepts the hint directly through the dialog's handler.
        Play.UI.HintDialog.OnApplyedClicked();
        Host.Run(2f);
        var placed = Assert.Single(game.Word.CorrectLetters);
        Assert.True(placed.transform.IsChildOf(Slot(placed.Character).transform));

        foreach (var rest in game.Word.Letters.Except(game.Word.CorrectLetters).ToList())
        {
            Drop(rest, Slot(rest.Character));
            Host.Run(0.5f);
        }
        Assert.True(Play.UntilWon(10f));
        // A level finished after accepting a hint is saved as COMPLETE_WITH_HELP.
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITH_HELP, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.Words, 0));
    }

    /// <summary>
    /// A second finger drags another tile while the first holds one: only the held tile's own
    /// let-go is its drop, and that one flies back to the tray.
    /// </summary>
    [Fact]
    public void AnotherTilesLetGoIsNoDropOfTheHeldTile()
    {
        var game = Start();
        var held = game.Word.Letters[0];
        var touch = new PointerEventData(EventSystem.current) { position = Pointer.ScreenPosition(held.gameObject) };
        // Starts a drag on the held tile by calling its begin handlers directly and not ending it,
        // like a finger that stays down.
        foreach (var h in held.GetComponents<IBeginDragHandler>()) h.OnBeginDrag(touch);
        Drop(game.Word.Letters[1], Slot(game.Word.Letters[1].Character));
        Host.Run(0.5f);
        // The other tile's correct drop counts no mistake against the held tile.
        Assert.Equal(0, Get<int>(game, "_mistakesMade"));
        // Ending the held drag where it began is the held tile's own drop. It counts one mistake
        // and sends the tile back to local zero in the tray.
        foreach (var h in held.GetComponents<IEndDragHandler>()) h.OnEndDrag(touch);
        Host.Run(1.5f);
        Assert.Equal(1, Get<int>(game, "_mistakesMade"));
        Assert.Equal(Vector3.zero, held.transform.localPosition);
    }

    /// <summary>The tray shuffles a word with a repeated letter without ever spelling it.</summary>
    [Fact]
    public void TheTrayNeverSpellsAWordWithARepeatedLetter()
    {
        var game = Start("tat");
        var slots = Object.FindObjectOfType<UnusedLetterPanel>().transform.Find("Slots");
        for (int round = 0; round < 10; round++)
        {
            // Concatenates the names of the tray's slot children in order and checks they never
            // spell the word.
            Assert.NotEqual("tat", string.Concat(slots.Cast<Transform>().Select(s => s.name)));
            // Each restart deals the letters again, and two seconds lets them settle before the
            // next check.
            game.Restart();
            Host.Run(2f);
        }
    }
}
