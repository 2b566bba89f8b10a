using System.Collections.Generic;
using System.Linq;
using DRARITEC.Lantern.Scripts.Utils;
using MiniGames.Puzzle;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PuzzleTests : GameTest
{
    /// <summary>A rect under the parent, stretched over it between the anchors.</summary>
    private static RectTransform Rect(GameObject parent, string name, Vector2 min, Vector2 max)
    {
        var rt = Scenes.Child(parent, name).AddComponent<RectTransform>();
        rt.anchorMin = min;
        rt.anchorMax = max;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        return rt;
    }

    /// <summary>
    /// The Puzzle scene: an overlay canvas (world units are screen pixels) with its raycaster, the
    /// picture and the rect it is cut from, the perimeter the pieces are spread along, and the
    /// fragment generator with its mask template, cameras and soft mask.
    /// </summary>
    internal static PuzzleGame Load(int level)
    {
        Host.RegisterResource("Texture" + level % 10, new Texture2D(1024, 768));
        return Play.MiniGame<PuzzleGame>(CoreData.eMiniGame.PUZZLE, level, () =>
        {
            var canvas = new GameObject("Canvas");
            var screen = canvas.AddComponent<RectTransform>();
            screen.sizeDelta = new Vector2(Host.ScreenWidth, Host.ScreenHeight);
            screen.position = new Vector3(Host.ScreenWidth / 2f, Host.ScreenHeight / 2f, 0f);
            canvas.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
            var raycaster = canvas.AddComponent<GraphicRaycaster>();
            var picture = Rect(canvas.gameObject, "Picture", Vector2.zero, Vector2.one);
            var under = Rect(picture.gameObject, "Under", Vector2.zero, Vector2.one).gameObject.AddComponent<Image>();
            var target = Rect(picture.gameObject, "Target", Vector2.zero, Vector2.one).gameObject.AddComponent<Image>();
            var perimeter = Rect(canvas, "Perimeter", Vector2.zero, Vector2.one);

            var generatorGo = new GameObject("FragmentGenerator");
            var generator = generatorGo.AddComponent<FragmentGenerator>();
            generator.Template = Scenes.Child(generatorGo, "Template").AddComponent<FragmentTemplate>();
            foreach (var side in new[] { "top", "left", "right", "bottom" })
                foreach (var kind in new[] { "Tab", "Blank", "Fill" })
                {
                    var part = Scenes.Child(generator.Template.gameObject, side + kind);
                    part.AddComponent<RectTransform>().sizeDelta = new Vector2(20f, 20f);
                    typeof(FragmentTemplate).GetField(side + kind).SetValue(generator.Template, part);
                }
            generator.FragmentCamera = Scenes.Child(generatorGo, "Fragment Camera").AddComponent<Camera>();
            generator.MaskCamera = Scenes.Child(generatorGo, "Mask Camera").AddComponent<Camera>();
            generator.MaskContainer = Scenes.Child(generatorGo, "Mask");
            generator.SoftMask = generator.MaskContainer.AddComponent<SoftMaskNoBlendScript>();
            generator.MaskedImage = Scenes.Child(generator.MaskContainer, "Masked").AddComponent<Image>();
            generator.MaskedImageTransform = generator.MaskContainer.AddComponent<RectTransform>();
            generatorGo.SetActive(false);

            var gameGo = new GameObject("PuzzleGame");
            gameGo.AddComponent<PerimeterMover>().Set("_unsolvedPerimentr", perimeter);
            var constructor = gameGo.AddComponent<Constructor>();
            constructor.FragmentGenerator = generator;
            var game = gameGo.AddComponent<PuzzleGame>()
                .Set("_constructor", constructor).Set("_targetImage", target).Set("_underImage", under)
                .Set("_cutRectTransform", target.rectTransform).Set("_raycaster", raycaster);
            new GameObject("PuzzleTutorial").AddComponent<PuzzleTutorial>().Set("_puzzleGame", game);
        });
    }

    /// <summary>Drags with the mouse (the game reads it itself) from one screen point to another.</summary>
    private static void Drag(Vector2 from, Vector2 to)
    {
        Play.Drag(from, to, 5);
        Host.Run(0.5f);
    }

    /// <summary>The pieces left to place, once the game has spread them around the edge.</summary>
    private static FragmentObject[] Spread(PuzzleGame game)
    {
        Assert.True(Host.RunUntil(() => Get<IEnumerable<FragmentObject>>(game, "_fragments") != null, 10f));
        return Get<IEnumerable<FragmentObject>>(game, "_fragments").ToArray();
    }

    private static void PlaceAll(IEnumerable<FragmentObject> pieces)
    {
        foreach (var piece in pieces.Where(p => p.enabled))
            Drag(piece.Piece.transform.position, piece.InPuzzleLocalPosition + new Vector2(10f, -10f));
    }

    [Fact]
    public void PlacingEveryPieceWinsTheLevel()
    {
        Play.Boot();
        var pieces = Spread(Load(0));
        Assert.Equal(5, pieces.Length);
        var first = pieces[0];
        Drag(first.Piece.transform.position, first.InPuzzleLocalPosition + new Vector2(300f, 0f));
        Assert.True(first.enabled);
        Assert.Equal(Vector3.zero, first.Piece.transform.localPosition);
        PlaceAll(pieces);
        Assert.All(pieces, p => Assert.Equal(p.InPuzzleLocalPosition, (Vector2)p.Piece.transform.position));
        Assert.True(Play.UntilWon(10f));
        // The win waited for the mission's speech: its bubble slid in and back (an NGUI tween) to close it.
        Assert.False(Play.UI.TelvavelSpeakDialog.gameObject.activeSelf);
        Assert.Equal(Vector3.zero, Play.UI.TelvavelSpeakDialog.tweenPos.transform.localPosition);
        Play.AssertWon(CoreData.eMiniGame.PUZZLE, saved: d => d.puzzleLevelStatuses);
    }

    [Fact]
    public void TheThirdFarDropBringsTheHintThatPlacesAPiece()
    {
        Play.Boot();
        var pieces = Spread(Load(0));
        for (int mistake = 0; mistake < 3; mistake++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            Drag(pieces[0].Piece.transform.position, new Vector2(640f, 20f));
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        Play.Click("Button Yes");
        Host.Run(3f);
        var placed = Assert.Single(pieces, p => !p.enabled);
        Assert.Equal(placed.InPuzzleLocalPosition, (Vector2)placed.Piece.transform.position);
    }

    /// <summary>
    /// The piece left in place was cleared from the constructor's own array: with the first one
    /// left, spreading failed (its size was read from that cell), and the next level kept it.
    /// </summary>
    [Fact]
    public void WhicheverPieceStaysTheLevelStartsAndTheNextHoldsOnlyItsOwn()
    {
        Play.Boot();
        PuzzleGame game = null;
        FragmentObject[] pieces = null;
        for (int seed = 0; pieces == null || pieces.Any(p => p.Row == 0 && p.Column == 0); seed++)
        {
            Assert.True(seed < 30);
            UnityEngine.Random.InitState(seed);
            pieces = Spread(game = Load(0));
        }
        PlaceAll(pieces);
        Assert.True(Play.UntilWon(10f));
        Play.Click("Button Play Next");
        Assert.True(Host.RunUntil(() => Play.UI.MiniGameTopPanel.IsActive, 10f));
        Spread(game);
        Assert.Equal(6, Object.FindObjectsOfType<FragmentObject>().Length);
        Assert.Empty(Host.Errors);
    }
}
