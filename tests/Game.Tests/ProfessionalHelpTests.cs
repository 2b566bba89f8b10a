/*
 * Tests the ProfessionalHelp minigame, where tools are dragged from a scrolling strip into slots.
 * Start registers a Levels/Fireman resource with three empty slots and three hidden filled twins
 * for hose, axe and helmet. It then builds the game with two professions and one level config
 * asking for two correct tools and one wrong tool. EmptySlots lists the slots still to fill, Item
 * picks a strip entry by name, and Ngui.Drag drops entries on slot positions. Wrong drops are
 * counted in the private _mistakesMade field.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGames.ProfessionalHelp;
using StandIn;
using UnityEngine;
using Xunit;

public class ProfessionalHelpTests : GameTest
{
    /// <summary>
    /// The scene: under the UI camera a drag root and the strip (scroll view, grid holding the item
    /// template, top border); in Resources the fireman's level, a root with its camera, three empty
    /// slots and the filled ones paired with them. Level 0: two fireman's tools and one doctor's.
    /// </summary>
    private static ProfessionalHelpGame Start()
    {
        Play.Boot();
        // The filled slots are given this atlas, built around a 4 by 4 texture.
        var atlas = Ngui.Atlas("Fireman Atlas", new Texture2D(4, 4) { name = "fireman" });
        Host.RegisterResource("Levels/Fireman", Host.Prefab("Fireman", go =>
        {
            // The level prefab is its own UIRoot with an orthographic camera, under which the
            // empty and filled slot groups sit.
            go.AddComponent<UIRoot>();
            var level = go.AddComponent<ProfessionalHelpLevel>();
            var camera = Scenes.Child(go, "Camera");
            camera.AddComponent<Camera>().orthographic = true;
            GameObject empty = Scenes.Child(camera, "Empty"), filled = Scenes.Child(camera, "Filled");
            level.emptyItems = new List<UISprite>();
            level.filledItems = new List<UISprite>();
            // Each tool gets an empty slot and a filled twin at the same index and position; the
            // twins start inactive.
            foreach (var (tool, i) in new[] { "hose", "axe", "helmet" }.Select((t, i) => (t, i)))
            {
                level.emptyItems.Add(Slot(empty, tool, i));
                level.filledItems.Add(Slot(filled, tool, i));
                level.filledItems[i].atlas = atlas;
                level.filledItems[i].gameObject.SetActive(false);
            }
        }));
        return Play.MiniGame<ProfessionalHelpGame>(CoreData.eMiniGame.PROFESSIONAL_HELP, 0, () =>
        {
            // The camera that Scenes.UiRoot supplies parents both the drag root and the strip.
            var camera = Scenes.UiRoot("Game UI").GetComponentInChildren<Camera>().gameObject;
            Scenes.Child(camera, "Drag Root").AddComponent<UIDragDropRoot>();
            var strip = Scenes.Child(camera, "Scroll View");
            // The strip sits 300 units below the camera and its top border 120 units above the
            // strip, at -180 in camera terms.
            strip.transform.localPosition = new Vector3(0f, -300f);
            strip.AddComponent<UIPanel>();
            var game = new GameObject("ProfessionalHelpGame").AddComponent<ProfessionalHelpGame>();
            game.scrollView = strip.AddComponent<UIScrollView>();
            game.grid = Scenes.Child(strip, "Grid").AddComponent<UIGridWithFlexibleCellSize>();
            game.grid.cellWidth = 20f;
            // This single Item is the template carrying the drag item component; the tests later
            // find the strip's entries under the grid by tool name, three of them for level 0.
            var item = Scenes.Child(game.grid.gameObject, "Item");
            item.AddComponent<BoxCollider2D>();
            game.dragDropItem = item.AddComponent<ProfessionalHelpDragDropItem>();
            game.dragDropItem.mTexture = item.AddComponent<UISprite>();
            game.dragDropItem.grid = game.grid;
            game.dragDropItem.scrollTopBorder = Scenes.Child(strip, "Top Border").AddComponent<UISprite>();
            game.dragDropItem.scrollTopBorder.transform.localPosition = new Vector3(0f, 120f);
            // Index order matters: numProfessional 0 picks the fireman, whose level name is the
            // registered resource, so the wrong tool comes from the doctor.
            game.levelData = new List<ProfessionalHelpGame.LevelData>
            {
                Profession("Levels/Fireman", "hose", "axe", "helmet"),
                Profession("Levels/Doctor", "syringe", "bandage")
            };
            game.levels = new List<ProfessionalHelpGame.LevelConfig> { new ProfessionalHelpGame.LevelConfig { numProfessional = 0, numCorrectItems = 2, numWrongItems = 1 } };
            new GameObject("Tutorial").AddComponent<ProffessionalHelpTutorial>().Set("_professionalHelpGame", game);
        });
    }

    private static UISprite Slot(GameObject parent, string tool, int i)
    {
        var sprite = Scenes.Child(parent, tool).AddComponent<UISprite>();
        sprite.spriteName = tool;
        // Slots sit 300 units apart at height 200, so x is -300, 0 and 300 for indices 0, 1 and 2.
        sprite.transform.localPosition = new Vector3(300f * (i - 1), 200f);
        return sprite;
    }

    private static ProfessionalHelpGame.LevelData Profession(string level, params string[] tools)
    {
        // itemNamesEng holds the bare tool names, which match the slot sprite names and the strip
        // entries; itemNames gets a Name prefix.
        return new ProfessionalHelpGame.LevelData
        {
            levelName = level,
            ProfessionStory = "Professions.Story." + level,
            itemNames = tools.Select(t => "Name " + t).ToList(),
            itemNamesEng = tools.ToList()
        };
    }

    private static List<UISprite> EmptySlots(ProfessionalHelpGame game)
    {
        // Only active empty slots are still to be filled; two of the three are active for level 0.
        return game.Level.emptyItems.Where(e => e.gameObject.activeSelf).ToList();
    }

    private static GameObject Item(ProfessionalHelpGame game, string name)
    {
        return game.grid.GetChildList().Select(t => t.gameObject).First(g => g.name == name);
    }

    [Fact]
    public void DraggingTheToolsIntoTheirSlotsWinsTheLevel()
    {
        var game = Start();
        var slots = EmptySlots(game);
        // Two correct tools give two active slots, and with the one wrong tool the strip holds
        // three entries.
        Assert.Equal(2, slots.Count);
        Assert.Equal(3, game.grid.GetChildList().Count);

        var wrong = Item(game, "syringe");
        // Dropping the doctor's syringe on a fireman slot counts one mistake, puts the syringe
        // back under the grid and leaves the slot empty.
        Ngui.Drag(wrong, slots[0].transform.position);
        Host.Run(1f);
        Assert.Equal(1, Get<int>(game, "_mistakesMade"));
        Assert.Equal(game.grid.transform, wrong.transform.parent);
        Assert.True(slots[0].gameObject.activeSelf);

        foreach (var slot in slots)
        {
            // Each slot's sprite name is the name of the tool that fits it.
            Ngui.Drag(Item(game, slot.spriteName), slot.transform.position);
            Host.Run(1f);
        }
        Assert.True(Play.UntilWon(10f));
        // On the win every filled twin is shown, the unused third one included.
        Assert.True(game.Level.filledItems.All(f => f.gameObject.activeInHierarchy));
        Play.AssertWon(CoreData.eMiniGame.PROFESSIONAL_HELP);
    }

    [Fact]
    public void TheThirdWrongDropBringsTheHintThatPlacesATool()
    {
        var game = Start();
        var wrong = Item(game, "syringe");
        // A drop 0.2 units from where the item started lands on no slot and counts as no mistake.
        Ngui.Drag(wrong, wrong.transform.position + new Vector3(0.2f, 0f));
        Host.Run(1f);
        Assert.Equal(0, Get<int>(game, "_mistakesMade"));

        for (int i = 0; i < 3; i++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            Ngui.Drag(wrong, EmptySlots(game)[0].transform.position);
            Host.Run(1f);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // The hint's Yes handler is called directly instead of through a click.
        Play.UI.HintDialog.OnApplyedClicked();
        Host.Run(2f);
        // The hint places one of the two tools: one slot stays empty and the strip drops to two
        // entries, the other correct tool and the syringe.
        var last = Assert.Single(EmptySlots(game));
        Assert.Equal(2, game.grid.GetChildList().Count);

        Ngui.Drag(Item(game, last.spriteName), last.transform.position);
        Assert.True(Play.UntilWon(10f));
        // Taking the hint marks level 0 complete with help.
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITH_HELP, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.PROFESSIONAL_HELP, 0));
    }
}
