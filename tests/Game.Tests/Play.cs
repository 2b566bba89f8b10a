#pragma warning disable SYSLIB0011 // the saves are BinaryFormatter files
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using MiniGames;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shared builders for the tests: the program started as the example starts it, and a minigame
/// scene as its scene file would hold it (the shared minigame UI with its dialogs wired to their
/// tweens, the game's tutorial and the game), played from the main menu. Art is blank.
/// </summary>
public static class Play
{
    /// <summary>Starts the program and runs frames until the main menu is up.</summary>
    public static MainMenu Boot(bool tutorialsDone = true)
    {
        Server.Start();
        Device.AccountName = "player@example.com";
        Device.GrantedPermissions.Add(PermissionProvider.GetAccountsPermission);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Boot);
        if (!Host.RunUntil(() => UnityEngine.Object.FindObjectOfType<MainMenu>() != null && !SceneFadeTransition.Fading, 30f))
            throw new TimeoutException("The main menu did not come up.");
        if (tutorialsDone)
            foreach (CoreData.eMiniGame game in Enum.GetValues(typeof(CoreData.eMiniGame)))
                CoreData.Instance.TutorialComplete(game);
        return UnityEngine.Object.FindObjectOfType<MainMenu>();
    }

    /// <summary>
    /// Registers the minigame's scene (the shared UI, then what build makes: the game and its
    /// tutorial) and the Window Win Sticker prefab, and loads the scene at the level given, as the
    /// level wheel does; runs frames until the fade has ended.
    /// </summary>
    public static TGame MiniGame<TGame>(CoreData.eMiniGame game, int level, Action build) where TGame : MiniGame
    {
        string scene = CoreData.SceneNameForMiniGame(game);
        Host.RegisterResource("Window Win Sticker", Host.Prefab("Window Win Sticker", go =>
        {
            var window = go.AddComponent<WinStickerWindow>();
            window.mTransformRotation = Scenes.Child(go, "Rotation").transform;
            window.mTransformBack = Scenes.Child(go, "Back").transform;
            window.spriteSticker = Scenes.Child(go, "Sticker").AddComponent<UISprite>();
            Button(go, "Button Close", window, "CloseClick");
        }));
        Host.RegisterScene(scene, () =>
        {
            MiniGameUi();
            build();
        });
        CoreData.Instance.SetNumActiveLevel(level);
        CoreData.Instance.activeMiniGame = game;
        SceneFadeTransition.LoadLevel(scene);
        if (!Host.RunUntil(() => SceneManager.GetActiveScene().name == scene && !SceneFadeTransition.Fading, 30f))
            throw new TimeoutException("The minigame did not come up.");
        Host.Step();
        return UnityEngine.Object.FindObjectOfType<TGame>();
    }

    public static MiniGameUI UI { get { return UnityEngine.Object.FindObjectOfType<MiniGameUI>(); } }

    /// <summary>The minigame UI: win, hint, top panel, praise, speech and tutorial dialogs.</summary>
    public static MiniGameUI MiniGameUi()
    {
        var root = Scenes.UiRoot("MiniGame UI");
        var ui = root.AddComponent<MiniGameUI>();

        var win = Scenes.Child(root, "Win Dialog");
        ui.WinDialog = win.AddComponent<WinDialog>();
        ui.WinDialog.tweenCompleteWithoutHelp = Tween(win, "Complete Without Help");
        ui.WinDialog.tweenCompleteWithHelp = Tween(win, "Complete With Help");
        var telvavel = Scenes.Child(win, "Telvavel").AddComponent<ITweenPosition>();
        telvavel.to = new Vector3(0f, 10f, 0f);
        telvavel.duration = 1f;
        telvavel.loopType = iTween.LoopType.loop;
        ui.WinDialog.telvavelTweenPosition = telvavel;
        Button(Scenes.Child(win, "Button Play Next"), "Button", ui.WinDialog, "FireNextClicked");
        Button(Scenes.Child(win, "Button Restart"), "Button", ui.WinDialog, "FireRestartClicked");
        Button(Scenes.Child(win, "Button Back"), "Button", ui.WinDialog, "FireBackClicked");
        win.SetActive(false);

        ui.HintDialog = Hint(root, "Hint Dialog");

        var panel = Scenes.Child(root, "Top Panel");
        var buttons = Scenes.Child(panel, "Buttons");
        ui.MiniGameTopPanel = panel.AddComponent<MiniGameTopPanel>().Set("_root", buttons);
        Button(buttons, "Button Tutorial", ui.MiniGameTopPanel, "OnTutorialButtonClick");
        Button(buttons, "Button Menu", ui.MiniGameTopPanel, "OnBackButtonClicked");

        var praise = Scenes.Child(root, "Correct Move Dialog");
        ui.CorrectMoveDialog = praise.AddComponent<CorrectMoveDialog>();
        ui.CorrectMoveDialog.tweenPositions = new[] { Tween(praise, "Praise", ui.CorrectMoveDialog, "OnCompleteTweenAnimation") };

        var speak = Scenes.Child(root, "Telvavel Speak Dialog");
        ui.TelvavelSpeakDialog = speak.AddComponent<TelvavelSpeakDialog>();
        ui.TelvavelSpeakDialog.tweenPos = Tween(speak, "Telvavel", ui.TelvavelSpeakDialog, "CompleteAnimation");
        ui.TelvavelSpeakDialog.tweenPos.gameObject.AddComponent<UISprite>();
        ui.TelvavelSpeakDialog.label = Scenes.Child(Scenes.Child(speak, "Bubble"), "Text").AddComponent<UILabel>();
        ui.TelvavelSpeakDialog.skipDialog = Hint(root, "Speak Skip Dialog");
        speak.SetActive(false);

        var tutorial = Scenes.Child(root, "Tutorial Dialog");
        Button(tutorial, "Tap To Skip", tutorial.AddComponent<TutorialDialog>().Set("_skipDialog", Hint(root, "Tutorial Skip Dialog")), "SkipClick");
        tutorial.SetActive(false);
        return ui;
    }

    /// <summary>A yes/no dialog whose slide-out tween, when it ends, lets the dialog close.</summary>
    private static HintDialog Hint(GameObject root, string name)
    {
        var go = Scenes.Child(root, name);
        var hint = go.AddComponent<HintDialog>();
        hint.Set("tweensPosition", new[] { Tween(go, "Window", hint, "CompleteAnimation") })
            .Set("tweensAlpha", new TweenAlpha[0]);
        Button(go, "Button Yes", hint, "OnApplyedClicked");
        Button(go, "Button No", hint, "OnDeniedClicked");
        go.SetActive(false);
        return hint;
    }

    /// <summary>An NGUI button (with its collider) whose click calls the named method, as the scene wires it.</summary>
    private static GameObject Button(GameObject parent, string name, MonoBehaviour target, string method)
    {
        var go = Scenes.Child(parent, name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
        return go;
    }

    /// <summary>Clicks the shown button of that name (or under a parent of that name) in the minigame UI.</summary>
    public static void Click(string button)
    {
        Ngui.Click(UI.GetComponentsInChildren<UIButton>().First(b => b.name == button || b.transform.parent.name == button).gameObject);
        Host.Step();
    }

    /// <summary>The players' progress as the last save wrote it to playerData.dat.</summary>
    public static List<CoreData.PlayerData> Saves()
    {
        using (var file = File.OpenRead(Application.persistentDataPath + "/playerData.dat"))
            return (List<CoreData.PlayerData>)new BinaryFormatter().Deserialize(file);
    }

    /// <summary>The last player's progress in the save.</summary>
    public static CoreData.PlayerData Saved() { return Saves().Last(); }

    /// <summary>
    /// Presses the mouse on the first screen point and moves it through the others, so many frames
    /// at each; then lets go for a frame, unless told to hold on.
    /// </summary>
    public static void Drag(IEnumerable<Vector2> points, int frames = 1, bool letGo = true)
    {
        foreach (var point in points)
        {
            Host.MousePosition = point;
            Host.MouseButton(0, true);
            Host.Step(frames);
        }
        if (!letGo) return;
        Host.MouseButton(0, false);
        Host.Step();
    }

    /// <summary>Drags the mouse straight from one screen point to another in so many one-frame moves.</summary>
    public static void Drag(Vector2 from, Vector2 to, int moves)
    {
        Drag(Enumerable.Range(0, moves + 1).Select(i => Vector2.Lerp(from, to, i / (float)moves)));
    }

    /// <summary>A short slide whose end calls the named method, as the scene's tween events do.</summary>
    private static TweenPosition Tween(GameObject parent, string name, MonoBehaviour onFinished = null, string method = null)
    {
        var tween = Scenes.Child(parent, name).AddComponent<TweenPosition>();
        tween.to = new Vector3(0f, 100f, 0f);
        tween.duration = 0.3f;
        tween.enabled = false;
        if (onFinished != null) tween.onFinished.Add(new EventDelegate(onFinished, method));
        return tween;
    }

    /// <summary>Runs frames until the win dialog shows; false if it did not within the time.</summary>
    public static bool UntilWon(float seconds = 60f)
    {
        return Host.RunUntil(() => UI.WinDialog.gameObject.activeSelf, seconds);
    }

    /// <summary>
    /// What a won level leaves: the level complete (without help unless said), the next one open,
    /// nothing failed; and, given the game's statuses in the player data, the same in the last save.
    /// </summary>
    public static void AssertWon(CoreData.eMiniGame game, int level = 0, CoreData.eLevelStatus status = CoreData.eLevelStatus.COMPLETE_WITHOUT_HELP,
        Func<CoreData.PlayerData, CoreData.eLevelStatus[]> saved = null)
    {
        Xunit.Assert.Equal(status, CoreData.Instance.GetLevelStatus(game, level));
        Xunit.Assert.Equal(CoreData.eLevelStatus.OPEN, CoreData.Instance.GetLevelStatus(game, level + 1));
        if (saved != null)
        {
            Xunit.Assert.Equal(status, saved(Saved())[level]);
            Xunit.Assert.Equal(CoreData.eLevelStatus.OPEN, saved(Saved())[level + 1]);
        }
        Xunit.Assert.Empty(Host.Errors);
    }
}
