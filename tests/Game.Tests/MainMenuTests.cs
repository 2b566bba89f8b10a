/*
 * Drives the main menu end to end through the test host. Each test boots the menu with the saved
 * progress it needs, then clicks, taps keys, touches or runs frames, and checks windows, scene
 * loads, saved data and most of the time an empty error log. Progress writes level statuses into
 * CoreData, so it has to run inside Boot's callback, before the menu scene loads and reads them.
 * Pack and OpenMemory locate the Memory pack button and bring up its level select. Together the
 * tests cover the pack list, the level wheels, the parental gate in front of the shop, options,
 * mascot timing and the scene fade.
 */
using System.Linq;
using UniRx;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static MenuScenes;
using Level = CoreData.eLevelStatus;
using Game = CoreData.eMiniGame;

public class MainMenuTests : GameTest
{
    /// <summary>
    /// Single throws when no button, or more than one, carries the given mini game, so a menu with
    /// a missing or duplicated pack fails here.
    /// </summary>
    private static MiniGameButton Pack(Game game)
    {
        return Object.FindObjectsOfType<MiniGameButton>().Single(b => b.miniGame == game);
    }

    /// <summary>
    /// Marks levels 0 to upTo - 1 with the given status and opens level upTo. For example,
    /// Progress(MEMORY, 12) sets levels 0–11 and opens 12, leaving 13 onward untouched.
    /// </summary>
    private static void Progress(Game game, int upTo, Level status = Level.COMPLETE_WITHOUT_HELP)
    {
        for (int l = 0; l < upTo; l++) CoreData.Instance.SetLevelStatus(game, l, status);
        CoreData.Instance.SetLevelStatus(game, upTo, Level.OPEN);
    }

    [Fact]
    public void PacksShowProgressAndOpenTheLevelSelect()
    {
        Boot(() => Progress(Game.MEMORY, 12));
        // Captured before the level select opens, because Find only returns objects active in the
        // hierarchy and the pack list is switched off once the select shows.
        var packList = Find("Window Mini Games");
        Assert.EndsWith("_1", Pack(Game.MEMORY).stickers[0].spriteName);
        Assert.EndsWith("_2", Pack(Game.MEMORY).stickers[1].spriteName);
        Assert.Equal(Color.white, Pack(Game.MEMORY).GetComponent<UISprite>().color);
        Assert.Equal(Color.gray, Pack(Game.WAGONS).GetComponent<UISprite>().color);

        var select = OpenMemory();
        Assert.Same(select.gameObject, WindowManager.Instance.activeWindow);
        Assert.False(packList.activeSelf);

        // The first Escape leaves the level select for the pack list, and the run gives that
        // switch time to finish; a second Escape on the pack list asks to quit.
        Host.Tap(KeyCode.Escape);
        Host.Run(1f);
        Assert.Same(packList, WindowManager.Instance.activeWindow);
        Assert.False(Host.QuitRequested);
        Host.Tap(KeyCode.Escape);
        Host.Step();
        Assert.True(Host.QuitRequested);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Clicks the Memory pack and runs a second so the select window is up before FindObjectOfType
    /// looks for it.
    /// </summary>
    private static LevelSelectWindow OpenMemory()
    {
        Ngui.Click(Pack(Game.MEMORY).gameObject);
        Host.Run(1f);
        return Object.FindObjectOfType<LevelSelectWindow>();
    }

    [Fact]
    public void ALevelPickedOnTheWheelStartsAndTheMenuComesBackToIt()
    {
        Boot(() => Progress(Game.MEMORY, 12));
        // An empty Memory scene gives the fade something to load.
        Host.RegisterScene("Memory", () => { });
        // Icon indices are zero-based, so index 4 starts level 4, as the nActiveLevel assertion
        // shows.
        Ngui.Click(OpenMemory().levelIcons[4].gameObject);
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Memory" && !SceneFadeTransition.Fading, 30f));
        Assert.Equal(4, CoreData.Instance.nActiveLevel);
        Assert.Equal(Game.MEMORY, CoreData.Instance.activeMiniGame);

        // The minigame's back button names the level select to open, then loads the menu.
        CoreData.Instance.mainMenuStartWindow = MainMenu.eWindow.MEMORY_LEVEL_SELECT;
        Load<MainMenu>(Scenes.MainMenu);
        var select = Object.FindObjectOfType<LevelSelectWindow>();
        Assert.Same(select.gameObject, WindowManager.Instance.activeWindow);
        // Icons sit 36° apart around each wheel, with index 0 at the top. Coming back to level 4
        // turns the first wheel to -144° (4 × 36) to bring that icon up; the check is to one
        // decimal place.
        Assert.Equal(-144f, Mathf.DeltaAngle(0f, select.wheels[0].transform.localEulerAngles.z), 1);
        Assert.Empty(Host.Errors);
    }

    /// <summary>
    /// Returns the name of the one active child; Single throws unless exactly one of the icon's
    /// state sprites is shown.
    /// </summary>
    private static string Shown(LevelSelectIcon icon)
    {
        return icon.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).name;
    }

    [Fact]
    public void WheelsShowEachLevelLockWhatIsClosedAndTurn()
    {
        Boot(() =>
        {
            // Levels 0–11 complete with help and 12 open; level 0 is then overwritten, so icons 0,
            // 1, 12 and 13 cover all four states.
            Progress(Game.MEMORY, 12, Level.COMPLETE_WITH_HELP);
            CoreData.Instance.SetLevelStatus(Game.MEMORY, 0, Level.COMPLETE_WITHOUT_HELP);
        });
        var select = OpenMemory();
        Assert.Equal("Full Complete", Shown(select.levelIcons[0]));
        Assert.Equal("Complete With Help", Shown(select.levelIcons[1]));
        Assert.Equal("Open", Shown(select.levelIcons[12]));
        Assert.Equal("Lock", Shown(select.levelIcons[13]));
        // Wheel 2 holds levels 20–29, all locked, so it is disabled; wheel 1 (10–19) contains the
        // open level 12.
        Assert.True(select.wheels[2].isDisabled);
        Assert.False(select.wheels[1].isDisabled);

        // Clicking locked level 13 must not start a scene fade.
        Ngui.Click(select.levelIcons[13].gameObject);
        Host.Step();
        Assert.False(SceneFadeTransition.Fading);

        var angles = select.wheels.Select(w => w.transform.localEulerAngles.z).ToArray();
        // One right press should turn an enabled wheel by one icon (36°), while the disabled wheel
        // keeps its angle.
        foreach (var w in select.wheels) Ngui.Click(w.transform.parent.Find("Button Right").gameObject);
        Assert.Equal(36f, Mathf.DeltaAngle(angles[1], select.wheels[1].transform.localEulerAngles.z), 1);
        Assert.Equal(angles[2], select.wheels[2].transform.localEulerAngles.z);

        // A finger turns the first wheel a quarter round from one of its levels.
        var cam = UICamera.mainCamera;
        var wheel = select.wheels[0].transform;
        float angle = wheel.localEulerAngles.z;
        Vector2 centre = cam.WorldToScreenPoint(wheel.position);
        Vector2 start = cam.WorldToScreenPoint(select.levelIcons[3].transform.position);
        // The touch begins on level 3's icon and moves in six 15° steps around the wheel's screen
        // centre, reaching 90°. Each move comes on its own frame, and the release is at the
        // quarter turn.
        Host.Touch(0, start, TouchPhase.Began);
        for (int step = 1; step <= 6; step++)
        {
            Host.Step();
            Host.Touch(0, centre + (Vector2)(Quaternion.Euler(0f, 0f, 15f * step) * (start - centre)), TouchPhase.Moved);
        }
        Host.Step();
        Host.Touch(0, centre + (Vector2)(Quaternion.Euler(0f, 0f, 90f) * (start - centre)), TouchPhase.Ended);
        Host.Run(1f);
        // DeltaAngle gives a signed difference, so the wheel must end up turned between 80° and
        // 180° in the positive direction.
        Assert.InRange(Mathf.DeltaAngle(angle, wheel.localEulerAngles.z), 80f, 180f);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ParentalGateShowsItsNumberInWordsAndLetsOnlyThatNumberThrough()
    {
        Boot();
        Host.RegisterScene("Shop", () => { });
        Ngui.Click(Find("Shop"));
        Host.Step();
        // The typed number differs from the one shown, 777 when the gate shows 888 and 888
        // otherwise, so it is always wrong; the gate closes and an info window shows its message.
        int number = GateNumber();
        Type(number == 888 ? 777 : 888);
        Assert.Null(Object.FindObjectOfType<ParentControlWindow>());
        Assert.Equal("Неверное число. Попробуйте ещё раз.", Info());

        Ngui.Click(Find("Shop"));
        Host.Step();
        number = GateNumber();
        // GateNumber reads each digit from 1–8 or 2–8, never zero, so number / 10 is the first two
        // digits. For example, 345 is typed as "34", which leaves the gate open, then "5", which
        // passes.
        Type(number / 10);
        Assert.NotNull(Object.FindObjectOfType<ParentControlWindow>());
        Type(number % 10);
        Assert.Null(Object.FindObjectOfType<ParentControlWindow>());
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "Shop", 30f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void OptionsShowTheVersionAndPlayerAndKeepTheVolumesSet()
    {
        Boot();
        Ngui.Click(Find("Options"));
        Host.Step();
        // The label must match exactly, including the two spaces.
        Assert.Equal("1.0  #1", Find("Version").GetComponent<UILabel>().text);
        Assert.Equal("player@example.com", Find("Device Id").GetComponent<UILabel>().text);
        Assert.Equal(AudioManager.musicVolume, Find("Music").GetComponent<UISlider>().value);
        // Setting a slider's value runs its onChange delegate, wired in RegisterWindows to the
        // window's volume handler, so AudioManager reflects it straight away.
        Find("Sfx").GetComponent<UISlider>().value = 0.25f;
        Find("Music").GetComponent<UISlider>().value = 0.5f;
        Assert.Equal(0.25f, AudioManager.sfxVolume);
        Assert.Equal(0.5f, AudioManager.musicVolume);

        Ngui.Click(Find("Close"));
        Assert.Null(Object.FindObjectOfType<OptionsWindow>());
        // Closing the window must write exactly one save, carrying both volumes.
        var saved = Assert.Single(Play.Saves());
        Assert.Equal(0.25f, saved.sfxVolume);
        Assert.Equal(0.5f, saved.musicVolume);
        Assert.Empty(Host.Errors);
    }

    /// <summary>Runs frames for the time given; whether the mascot's scale moved meanwhile.</summary>
    private static bool Bounces(float seconds)
    {
        var mascot = Find("Zenrivia").transform;
        bool moved = false;
        // The scale check runs before each step in the loop, so at least one frame is checked
        // whenever seconds is positive.
        for (float end = Time.unscaledTime + seconds; Time.unscaledTime < end; Host.Step())
            moved |= mascot.localScale != Vector3.one;
        return moved;
    }

    [Fact]
    public void MascotBouncesAfterTheFirstLaunchAndWhenThePlayerIsIdle()
    {
        Boot();
        // No bounce in the first 3.5 s after boot, then one within the next 2 s. After a click, 40
        // s pass with no bounce, and a bounce follows within 10 s.
        Assert.False(Bounces(3.5f));
        Assert.True(Bounces(2f));
        Host.Click();
        Assert.False(Bounces(40f));
        Assert.True(Bounces(10f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void MascotBouncesBackFromTheShopAndAfterEverySecondMinigame()
    {
        Boot();
        Host.RegisterScene("Shop", () => { });
        Host.RegisterScene("Memory", () => { });
        // Returning from the first Memory run gives no bounce, the second does, and so does
        // returning from the shop.
        foreach (var (scene, bounce) in new[] { ("Memory", false), ("Memory", true), ("Shop", true) })
        {
            Load<Transform>(scene);
            Load<MainMenu>(Scenes.MainMenu);
            Assert.Equal(bounce, Bounces(5.5f));
        }
    }

    [Fact]
    public void SceneFadeCoversInTheGamesColourCountsExitsAndIgnoresLoadsWhileFading()
    {
        Boot();
        Host.RegisterScene("Shop", () => { });
        Host.RegisterScene("Memory", () => { });
        // Reads the private static _instance field by reflection; GetValue takes null because the
        // field is static.
        var fade = (SceneFadeTransition)typeof(SceneFadeTransition).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        var panel = Get<UITexture>(fade, "_panel");
        // Gives Memory a red fade colour, so the panel's colour shows which game the fade belongs
        // to.
        Get<System.Collections.Generic.List<SceneFadeTransition.ColorMinigameData>>(fade, "colors")
            .Add(new SceneFadeTransition.ColorMinigameData { color = Color.red, minigame = Game.MEMORY });

        // The Shop load is issued while the Memory fade is running and is ignored, so Memory
        // becomes the active scene.
        SceneFadeTransition.LoadLevel("Memory");
        SceneFadeTransition.LoadLevel("Shop");
        Assert.True(SceneFadeTransition.Fading);
        Assert.True(Host.RunUntil(() => panel.color == Color.red, 1f));
        Assert.True(Host.RunUntil(() => !SceneFadeTransition.Fading, 30f));
        Assert.Equal("Memory", SceneManager.GetActiveScene().name);

        // Leaving Memory for the menu is also covered in red.
        SceneFadeTransition.LoadLevel(Scenes.MainMenu);
        Assert.True(Host.RunUntil(() => panel.color == Color.red, 1f));
        Assert.True(Host.RunUntil(() => !SceneFadeTransition.Fading, 30f));
        Load<Transform>("Shop");
        Load<MainMenu>(Scenes.MainMenu);
        var counter = SceneLoaderCounter.Instance;
        // At this point one mini game exit has been counted (Memory to menu), along with one shop
        // visit, and the previous scene is the shop.
        Assert.Equal((1, 1, true), (counter.MiniGameExits, counter.ShopVisited, counter.PreviousSceneIsShop));

        // FadeIn and FadeOut return UniRx observables that the test subscribes to with no
        // handlers. After half a second the panel should be fully opaque and fading, then fully
        // clear, not fading and switched off.
        SceneFadeTransition.FadeIn().Subscribe();
        Host.Run(0.5f);
        Assert.Equal((true, 1f), (SceneFadeTransition.Fading, panel.color.a));
        SceneFadeTransition.FadeOut().Subscribe();
        Host.Run(0.5f);
        Assert.Equal((false, 0f), (SceneFadeTransition.Fading, panel.color.a));
        Assert.False(fade.gameObject.activeSelf);
        Assert.Empty(Host.Errors);
    }
}
