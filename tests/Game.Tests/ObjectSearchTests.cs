/*
 * Tests the ObjectSearch minigame on a scene built in code. Start boots the program and hands
 * Play.MiniGame a builder for a Street prefab: four named items two units apart along x, and a
 * hatch and a well, each with a lid. The builder also makes an icon table for the asked items and
 * level data in which all 30 levels ask for items 0, 1 and 2. Item finds a scene item by name
 * prefix, and Asked reads the sprite names of the shown icons. Together they tell the tests what
 * the game wants before they click with Pointer.
 */
using System.Linq;
using MiniGames.ObjectSearch;
using StandIn;
using UnityEngine;
using Xunit;

public class ObjectSearchTests : GameTest
{
    /// <summary>
    /// Order matters: the level data refers to items by index, so every level asks for apple, pear
    /// and cup and never ball, which the tests use as the wrong item.
    /// </summary>
    private static readonly string[] Names = { "apple", "pear", "cup", "ball" };

    /// <summary>
    /// The ObjectSearch scene: icons in a table, the level data (level 0 asks for three of the first
    /// three names), three street prefabs holding every item, a hatch with its lid and a well with
    /// its lid, which has no verse.
    /// </summary>
    private static ObjectSearchGame Start(int level = 0)
    {
        Play.Boot();
        return Play.MiniGame<ObjectSearchGame>(CoreData.eMiniGame.OBJECT_SEARCH, level, () =>
        {
            var street = Host.Prefab("Street", go =>
            {
                // Each item is named with a _1 suffix, placed at x = 2 × index and given a
                // renderer and a collider so that a pointer click can hit it; ball ends up at x =
                // 6.
                go.AddComponent<ObjectSearchLevel>().items = Names.Select((n, i) =>
                {
                    var item = Scenes.Child(go, n + "_1");
                    item.transform.position = new Vector3(i * 2, 0, 0);
                    item.AddComponent<MeshRenderer>();
                    item.AddComponent<BoxCollider>();
                    return item;
                }).ToList();
                foreach (var hazard in new[] { "hatch", "well" })
                {
                    // Both the hazard and its lid get a collider. The hazard's DangerousObject and
                    // the lid's ProtectorObject then point at each other.
                    var hatch = Scenes.Child(go, hazard);
                    hatch.AddComponent<BoxCollider>();
                    // The hatch's lid is called hatch_renderer and the well's is called well_lid;
                    // the tests find them by these names.
                    var lid = Scenes.Child(hatch, hazard == "hatch" ? "hatch_renderer" : "well_lid");
                    lid.AddComponent<BoxCollider>();
                    var danger = hatch.AddComponent<DangerousObject>();
                    danger.protector = lid.AddComponent<ProtectorObject>();
                    danger.protector.dangetpus = danger;
                }
            });
            var root = Scenes.UiRoot();
            var effect = Scenes.Child(root, "Highlight");
            effect.AddComponent<ParticleSystem>();
            effect.SetActive(false);
            var go = new GameObject("ObjectSearch");
            // The highlighter's private _particleEffect is the inactive Highlight object, which
            // the hint test later finds active at the highlighted item's position.
            go.AddComponent<ParticleHighlighter>().Set("_particleEffect", effect);
            var game = go.AddComponent<ObjectSearchGame>();
            game._panelTable = Scenes.Child(root, "Icons").AddComponent<UITable>();
            game.itemIcons = Enumerable.Range(0, 4).Select(i => Scenes.Child(game._panelTable.gameObject, "Icon " + i).AddComponent<UISprite>()).ToList();
            game.questContainer = game._panelTable.gameObject.AddComponent<TweenPosition>();
            game.particleFindItem = Host.Prefab("Confetti").AddComponent<ParticleSystem>();
            // All three level scenes are the same Street prefab, so whichever one the game picks
            // holds every item.
            game.levelScene = Enumerable.Repeat(street.GetComponent<ObjectSearchLevel>(), 3).ToList();
            game.levelData = go.AddComponent<ObjectSearchLevelData>();
            game.levelData.items = Names.ToList();
            game.levelData.levels = Enumerable.Range(0, 30).Select(_ => new ObjectSearchLevelData.OSLevelData { items = { 0, 1, 2 } }).ToList();
            new GameObject("ObjectSearchTutorial").AddComponent<ObjectSearchTutorial>().Set("_objectSearch", game);
        });
    }

    private static GameObject Item(string name)
    {
        // StartsWith matches names without the _1 suffix; only the first ObjectSearchLevel in the
        // scene is searched.
        return Object.FindObjectOfType<ObjectSearchLevel>().items.First(i => i.name.StartsWith(name));
    }

    private static string[] Asked(ObjectSearchGame game)
    {
        // Only active icons count, so the result lists the asked items that are still shown.
        return game.itemIcons.Where(i => i.gameObject.activeSelf).Select(i => i.spriteName).ToArray();
    }

    [Fact]
    public void FindingEveryAskedItemWinsTheLevel()
    {
        var game = Start();
        var asked = Asked(game);
        // Sorted before comparing, since the test does not rely on the icons' order.
        Assert.Equal(new[] { "apple", "cup", "pear" }, asked.OrderBy(n => n));

        Pointer.Click(Item("ball"));
        Host.Run(0.5f);
        // A click on ball, which is never asked, changes neither the icons nor the item's active
        // state.
        Assert.Equal(asked, Asked(game));
        Assert.True(Item("ball").activeSelf);

        foreach (var name in asked)
        {
            Pointer.Click(Item(name));
            Host.Run(1f);
        }
        Assert.True(Play.UntilWon(5f));
        Play.AssertWon(CoreData.eMiniGame.OBJECT_SEARCH);
    }

    [Fact]
    public void TheThirdMistakeBringsTheHintWhichHighlightsAnAskedItem()
    {
        var game = Start();
        // The hint is checked closed before each of three wrong clicks, so it must open on the
        // third and not earlier.
        for (int i = 0; i < 3; i++)
        {
            Assert.False(Play.UI.HintDialog.gameObject.activeSelf);
            Pointer.Click(Item("ball"));
            Host.Run(0.5f);
        }
        Assert.True(Play.UI.HintDialog.gameObject.activeSelf);
        // Return accepts the hint here instead of a click on Button Yes.
        Host.Tap(KeyCode.Return);
        Host.Run(1f);
        var effect = GameObject.Find("Highlight");
        Assert.True(effect.activeSelf);
        // The highlighted item is the one at the effect's position; the items differ in x, so at
        // most one can match.
        var target = Names.Select(Item).First(i => i.transform.position == effect.transform.position);
        Assert.Contains(Asked(game), n => target.name.Contains(n));

        Pointer.Click(target);
        Host.Step();
        // Clicking the highlighted item hides the effect within one frame.
        Assert.False(effect.activeSelf);
    }

    [Fact]
    public void ADangerousObjectPlaysItsVerseOnce()
    {
        Start();
        var lid = GameObject.Find("hatch_renderer");
        Pointer.Click(lid);
        Host.Run(0.2f);
        Assert.True(Play.UI.TelvavelSpeakDialog.gameObject.activeSelf);
        // The AudioManager's private telvavelVoiceSource holds the clip that played.
        Assert.Equal("Search.Objects.Manhole", Get<AudioSource>(AudioManager.Instance, "telvavelVoiceSource").clip.name);
        // No BoxCollider is left under the hatch, its own or the lid's, so it cannot be clicked
        // again and the verse plays once.
        Assert.Empty(lid.transform.parent.GetComponentsInChildren<BoxCollider>());
        Assert.True(Host.RunUntil(() => !Play.UI.TelvavelSpeakDialog.gameObject.activeSelf, 10f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ADangerousObjectWithoutAVerseLeavesTheHintTimerRunning()
    {
        Start();
        Pointer.Click(GameObject.Find("well_lid"));
        // The well's lid has no verse, so clicking it does not stop the hint timer and the idle
        // hint still appears within 25 seconds.
        Assert.True(Host.RunUntil(() => Play.UI.HintDialog.gameObject.activeSelf, 25f));
    }
}
