using System.Collections.Generic;
using System.Linq;
using MiniGames.Maze;
using StandIn;
using UnityEngine;
using Xunit;

public class MazeTests : GameTest
{
    // The level's path: up from the start, a dead-end branch to the right ending in a swamp,
    // then on up to the finish.
    private static readonly Vector3[] Nodes = { new Vector3(0, 0, 0), new Vector3(0, 0, 3), new Vector3(2, 0, 3), new Vector3(0, 0, 3), new Vector3(0, 0, 6) };

    /// <summary>
    /// The Maze scene: the main camera, the character (MazeGame with its capsule, fade, light, final
    /// scene, flying helper, tutorial maze and step sound) and the tutorial; the level's maze, its
    /// path and the path trigger registered as Resources.
    /// </summary>
    private static MazeGame Start(int level)
    {
        Host.LayerNames[8] = "Ground";
        Host.RegisterResource("PathTrigger", Host.Prefab("PathTrigger", go => Scenes.Child(go, "Arrow").AddComponent<MeshRenderer>()));
        Host.RegisterResource("maze_easy_01", Host.Prefab("maze_easy_01", go =>
        {
            var ground = Scenes.Child(go, "Ground");
            ground.layer = 8;
            var box = ground.AddComponent<BoxCollider>();
            box.center = new Vector3(1, -0.05f, 3);
            box.size = new Vector3(20, 0.1f, 20);
        }));
        Host.RegisterResource("maze_easy_01_path", Host.Prefab("maze_easy_01_path", go =>
        {
            var path = go.AddComponent<MazePath>();
            path.nodes = Nodes.ToList();
            path.nodeTypes = new List<MazePath.eNodeType> { 0, 0, MazePath.eNodeType.SWAMP, 0, 0 };
            path.cameraPosition = new Vector3(1, 9, 0.5f);
        }));
        Play.Boot();
        return Play.MiniGame<MazeGame>(CoreData.eMiniGame.MAZE, level, () =>
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            var character = new GameObject("Character");
            var game = character.AddComponent<MazeGame>();
            var fade = Scenes.Child(Scenes.Child(Scenes.UiRoot("Fade"), "Panel"), "Sprite");
            fade.AddComponent<UISprite>();
            var fadeTween = fade.AddComponent<TweenAlpha>();
            fadeTween.duration = 0.5f;
            fadeTween.enabled = false;
            fade.transform.parent.gameObject.SetActive(false);
            var final = new GameObject("Final Scene").AddComponent<MazeFinalScene>();
            final.characterTransform = Scenes.Child(final.gameObject, "Character Place").transform;
            final.telvavelTransform = Scenes.Child(final.gameObject, "Telvavel Place").transform;
            final.animations = new Animation[0];
            var telvavel = new GameObject("Telvavel");
            telvavel.AddComponent<Animation>();
            var fly = Scenes.Child(new GameObject("Telvavel Fly"), "Telvavel").AddComponent<TweenPosition>();
            fly.duration = 1f;
            fly.enabled = false;
            fly.transform.parent.gameObject.SetActive(false);
            game.Set("_capsulCollider", character.AddComponent<CapsuleCollider>())
                .Set("_fadeInOutTween", fadeTween)
                .Set("_lightGo", new GameObject("Light"))
                .Set("_mazeFinalScene", final)
                .Set("_telvavel", telvavel)
                .Set("_telvavelTweenFly", fly)
                .Set("_tutorialMazeGo", new GameObject("Tutorial Maze"))
                .Set("_tutorialMazePath", new GameObject("Tutorial Path").AddComponent<MazePath>())
                .Set("_steps", character.AddComponent<AudioSource>());
            new GameObject("MazeTutorial").AddComponent<MazeTutorial>().Set("_mazeGame", game);
        });
    }

    /// <summary>Where the world points (x, 0, z) show on screen, each found when it is reached.</summary>
    private static IEnumerable<Vector2> OnScreen(params (float x, float z)[] points)
    {
        return points.Select(p => (Vector2)Camera.main.WorldToScreenPoint(new Vector3(p.x, 0, p.z)));
    }

    [Fact]
    public void DraggingTheCharacterAlongThePathToTheFinishWinsTheLevel()
    {
        var game = Start(0);
        Host.Run(2.5f);
        Play.Drag(OnScreen((0, 2), (0, 3)), 3, letGo: false);
        Assert.Equal(new Vector3(0, 0, 3), game.transform.position);

        // Into the swamp at the end of the branch: the next move pushes the character back a cell
        // and the helper speaks.
        Play.Drag(OnScreen((1, 3), (2, 3), (2, 3.2f)), 3);
        Assert.True(Host.RunUntil(() => Play.UI.TelvavelSpeakDialog.gameObject.activeSelf, 2f));
        Assert.Equal(new Vector3(1, 0, 3), game.transform.position);
        Assert.True(Host.RunUntil(() => !Play.UI.TelvavelSpeakDialog.gameObject.activeSelf, 5f));

        Play.Drag(OnScreen((0, 3), (0, 4.5f), (0, 6)), 3);
        Assert.True(Play.UntilWon(10f));
        Play.AssertWon(CoreData.eMiniGame.MAZE);
    }

    [Fact]
    public void TheFirstHintShowsThePathAndTheSecondCarriesTheCharacterToTheFinish()
    {
        var game = Start(0);
        var path = Object.FindObjectsOfType<MazePath>().Single(p => p.name.StartsWith("maze_easy_01_path"));
        AcceptHint();
        var arrows = path.Triggers.Where(t => t.GetComponentInChildren<Renderer>().enabled).Select(t => t.transform.position).ToList();
        Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f }, arrows.Select(p => p.z).OrderBy(z => z));
        Assert.All(arrows, p => Assert.Equal(0f, p.x));

        AcceptHint();
        Assert.True(Play.UntilWon(15f));
        Assert.Equal(CoreData.eLevelStatus.COMPLETE_WITH_HELP, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.MAZE, 0));
    }

    /// <summary>A path placed off the origin and scaled gets one trigger per cell, shared nodes too.</summary>
    [Fact]
    public void APathAwayFromTheOriginGetsOneTriggerPerCell()
    {
        Host.RegisterResource("PathTrigger", Host.Prefab("PathTrigger", go => Scenes.Child(go, "Arrow").AddComponent<MeshRenderer>()));
        var path = new GameObject("Path").AddComponent<MazePath>();
        path.transform.position = new Vector3(5, 0, 5);
        path.transform.localScale = Vector3.one * 2;
        path.nodes = Nodes.ToList();
        MazePath.CreatePathTriggers(path);
        Assert.Equal(9, path.Triggers.Count);
        Assert.Equal(9, path.Triggers.Select(t => t.transform.localPosition).Distinct().Count());
    }

    /// <summary>Waits for the hint offer (20 s without a move) and answers yes once it has slid in.</summary>
    private static void AcceptHint()
    {
        Assert.True(Host.RunUntil(() => Play.UI.HintDialog.gameObject.activeSelf, 25f));
        Host.Run(1f);
        Host.Tap(KeyCode.Return);
        Host.Run(1f);
    }
}
