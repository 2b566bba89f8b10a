/*
 * Tests for the Professions mini-game build its scene by hand and then play it with drags and
 * timed runs. Start boots the game and hands Play.MiniGame a setup callback. That callback wires
 * the praise dialog's extra slide, three professionals, one draggable tool, each job's tools with
 * their clip names, and thirty levels. OwnerOf maps whatever tool the game put on the draggable
 * item back through Jobs to the professional with that profession, so a test never hard-codes the
 * game's choice. DropOn drags onto a professional's back sprite, then lets 1.5 seconds of game
 * time pass so the game's reaction can finish before asserting.
 */
using System.Linq;
using MiniGames.Professions;
using StandIn;
using UnityEngine;
using Xunit;

public class ProfessionsTests : GameTest
{
    // In the order of LocalizationKeys.Proffessions.Stories.
    private static readonly (string name, string[] tools)[] Jobs =
    {
        ("Doktor", new[] { "shpric", "gradusnik", "bint", "tabletki" }),
        ("Pozharnyj", new[] { "shlang", "topor", "kaska", "lestnica" }),
        ("Povar", new[] { "kastrulya", "povareshka", "nozh", "skovoroda" })
    };

    /// <summary>
    /// The Professions scene: three professionals side by side (back, profession icons, four tool
    /// slots), the tool to drag below them, the professions' tools and clips, and every level
    /// naming the three professions.
    /// </summary>
    private static ProfessionsGame Start(int level = 0)
    {
        Play.Boot();
        return Play.MiniGame<ProfessionsGame>(CoreData.eMiniGame.PROFESSIONS, level, () =>
        {
            // The praise dialog of this scene has a second slide, which a correct move plays.
            var praise = Object.FindObjectOfType<CorrectMoveDialog>();
            // The slide starts disabled, and its onFinished calls OnCompleteTweenAnimation on the
            // dialog by name. Appending it to tweenPositions puts it among the tweens the dialog
            // plays.
            var slide = Scenes.Child(Scenes.Child(praise.gameObject, "Praise 2"), "Text").AddComponent<TweenPosition>();
            slide.enabled = false;
            slide.onFinished.Add(new EventDelegate(praise, "OnCompleteTweenAnimation"));
            praise.tweenPositions = praise.tweenPositions.Append(slide).ToArray();
            var root = Scenes.UiRoot();
            var game = Scenes.Child(root, "Professions").AddComponent<ProfessionsGame>();
            game.deniedInTutorialElements = new System.Collections.Generic.List<GameObject>();
            game.professionals = Enumerable.Range(0, 3).Select(i =>
            {
                var pro = Scenes.Child(root, "Professional " + i).AddComponent<Professional>();
                // For i = 0, 1, 2 this gives x = -400, 0 and 400, so the three backs are apart and
                // a drag onto one lands on that professional only.
                pro.transform.localPosition = new Vector3(i * 400 - 400, 100, 0);
                pro.back = Scenes.Child(pro.gameObject, "Back").AddComponent<UISprite>();
                // Each professional gets one icon per job, named after the job and kept in Jobs
                // order. The next line makes every icon's sprite name equal its job name.
                pro.profIcons = Jobs.Select(j => Scenes.Child(pro.gameObject, j.name).AddComponent<UISprite>()).ToArray();
                foreach (var icon in pro.profIcons) icon.spriteName = icon.name;
                pro.itemIcons = Enumerable.Range(0, 4).Select(s =>
                {
                    var slot = Scenes.Child(pro.gameObject, "Slot " + s).AddComponent<UISprite>();
                    var tool = Scenes.Child(slot.gameObject, "Tool").AddComponent<UISprite>();
                    // Every slot starts as slot_empty. The win test later expects slot 0 to carry
                    // the delivered tool's name.
                    tool.spriteName = "slot_empty";
                    return tool;
                }).ToList();
                return pro;
            }).ToList();
            game.dragDropItem = Scenes.Child(root, "Tool").AddComponent<ProfessionDragDropItem>();
            game.dragDropItem.transform.localPosition = new Vector3(0, -300, 0);
            // NGUI drags act on objects with colliders, so without this box the drag in DropOn has
            // nothing to hit.
            game.dragDropItem.gameObject.AddComponent<BoxCollider>();
            game.dragDropItem.game = game;
            game.dragDropItem.Set("_itemIcon", Scenes.Child(game.dragDropItem.gameObject, "Icon").AddComponent<UISprite>());
            // Each Profession holds its tools twice: as plain names in items and as Item records.
            // For example, "shpric" gives ClipName "Prof_shpric" and CorrectClipName
            // "Proffesions.Items.shpric".
            game.professions = Jobs.Select(j => new ProfessionsGame.Profession
            {
                name = j.name,
                items = j.tools.ToList(),
                Items = j.tools.Select(t => new ProfessionsGame.Item { Name = t, ClipName = "Prof_" + t, CorrectClipName = "Proffesions.Items." + t }).ToList()
            }).ToList();
            // All thirty levels list the same three job names, so any level passed to Start finds
            // the same data.
            game.levels = Enumerable.Range(0, 30).Select(_ => new ProfessionsGame.LevelData { proNames = Jobs.Select(j => j.name).ToList() }).ToList();
            new GameObject("ProfessionsTutorial").AddComponent<ProfessionsTutorial>().Set("_professionsGame", game);
        });
    }

    private static Professional OwnerOf(ProfessionsGame game, string tool)
    {
        // First throws if the tool belongs to no job, so a sprite name missing from Jobs fails the
        // test right here.
        var job = Jobs.First(j => j.tools.Contains(tool)).name;
        return game.professionals.First(p => p.professionName == job);
    }

    private static void DropOn(ProfessionsGame game, Professional pro)
    {
        Ngui.Drag(game.dragDropItem.gameObject, pro.back.transform.position);
        Host.Run(1.5f);
    }

    [Fact]
    public void GivingEveryToolToItsProfessionalWinsTheLevel()
    {
        var game = Start();
        Assert.True(game.dragDropItem.gameObject.activeSelf);
        var tool = game.dragDropItem.SpriteName;
        var home = game.dragDropItem.transform.localPosition;
        // First picks the earliest professional that does not own the tool; with three distinct
        // jobs, two always qualify.
        var wrong = game.professionals.First(p => p != OwnerOf(game, tool));
        DropOn(game, wrong);
        // A wrong drop gives nothing to that professional and sends the same tool back to where it
        // started.
        Assert.Empty(wrong.items);
        Assert.Equal(tool, game.dragDropItem.SpriteName);
        Assert.Equal(home, game.dragDropItem.transform.localPosition);

        // The tool is read again on each pass because the game picks it. Each pass expects the
        // owner to hold exactly that one tool, so the three tools shown must belong to three
        // different professionals.
        for (int moves = 0; moves < 3; moves++)
        {
            tool = game.dragDropItem.SpriteName;
            var owner = OwnerOf(game, tool);
            DropOn(game, owner);
            Assert.Equal(new[] { tool }, owner.items);
            Assert.Equal(tool, owner.itemIcons[0].spriteName);
        }
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.PROFESSIONS);
    }

    [Fact]
    public void TheThirdMistakeBringsTheHintThatTellsTheStoryAndMovesTheTool()
    {
        var game = Start();
        var tool = game.dragDropItem.SpriteName;
        var owner = OwnerOf(game, tool);
        for (int i = 0; i < 3; i++)
        {
            // The hint must still be hidden before each of the three wrong drops, which proves the
            // third drop is the one that opens it.
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            DropOn(game, game.professionals.First(p => p != owner));
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // Return confirms the hint. Half a second later the speaking dialog is up.
        Host.Tap(KeyCode.Return);
        Host.Run(0.5f);
        Assert.True(Play.UI.TelvavelSpeakDialog.gameObject.activeSelf);
        // Get reads AudioManager's private voice source. Its clip name is "Professions.Story."
        // plus the job, for example "Professions.Story.Povar".
        Assert.Equal("Professions.Story." + owner.professionName, Get<AudioSource>(AudioManager.Instance, "telvavelVoiceSource").clip.name);
        // The story plays before the tool moves: the owner holds nothing yet, and after three more
        // seconds holds the tool while a new tool is offered.
        Assert.Empty(owner.items);
        Host.Run(3f);
        Assert.Equal(new[] { tool }, owner.items);
        Assert.NotEqual(tool, game.dragDropItem.SpriteName);
    }
}
