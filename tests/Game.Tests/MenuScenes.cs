using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The main menu with its level selects and buttons, and the windows the menu, shop and creative
/// scenes load from Resources, built as the scenes and prefabs would hold them (blank art).
/// </summary>
public static class MenuScenes
{
    public static readonly CoreData.eMiniGame[] Pack = { CoreData.eMiniGame.MEMORY, CoreData.eMiniGame.PUZZLE, CoreData.eMiniGame.WAGONS };

    /// <summary>Starts the program, sets the progress, then loads the full main menu.</summary>
    public static MainMenu Boot(Action progress = null)
    {
        // No cross-promo banner in the feed: the ad asked for on the way into the shop is then the
        // video or nothing (a cached banner hangs that transition, see the report on NguiAd).
        Server.SetBanners("4");
        Play.Boot();
        RegisterWindows();
        Host.RegisterScene(Scenes.MainMenu, () => Menu());
        progress?.Invoke();
        return Load<MainMenu>(Scenes.MainMenu);
    }

    /// <summary>Loads the scene through the fade, as the game does, and waits until it is up.</summary>
    public static T Load<T>(string scene) where T : Component
    {
        SceneFadeTransition.LoadLevel(scene);
        if (!Host.RunUntil(() => SceneManager.GetActiveScene().name == scene && !SceneFadeTransition.Fading, 30f))
            throw new TimeoutException(scene + " did not come up: " + string.Join("\n", Host.Log.Skip(Host.Log.Count - 15)));
        Host.Run(0.5f);
        return Object.FindObjectOfType<T>();
    }

    public static GameObject Find(string name)
    {
        return Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    /// <summary>A child that takes clicks: a 2-D collider and a UIButton calling the method named.</summary>
    public static GameObject Button(GameObject parent, string name, MonoBehaviour target = null, string method = null)
    {
        var go = Scenes.Child(parent, name);
        go.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
        var button = go.AddComponent<UIButton>();
        if (target != null) button.onClick.Add(new EventDelegate(target, method));
        return go;
    }

    public static UILabel Label(GameObject parent, string name) { return Scenes.Child(parent, name).AddComponent<UILabel>(); }

    private static UISprite Sprite(GameObject parent, string name) { return Scenes.Child(parent, name).AddComponent<UISprite>(); }

    /// <summary>The menu: the pack list, a level select of three wheels for Memory, the shop,
    /// options and creative buttons, and the mascot.</summary>
    public static MainMenu Menu()
    {
        var menu = Scenes.BuildMainMenu(Pack);
        var root = menu.gameObject;
        var go = Scenes.Child(root, "Memory Level Select");
        go.SetActive(false);
        var window = go.AddComponent<LevelSelectWindow>();
        window.miniGame = CoreData.eMiniGame.MEMORY;
        window.mainMenu = menu;
        window.stickers = new List<UISprite>();
        window.childIcons = new UISprite[0];
        window.wheels = new LevelButtonsWheel[3];
        window.levelIcons = new LevelSelectIcon[30];
        Scenes.Child(go, "Scroll View").AddComponent<UIScrollView>();
        for (int w = 0; w < 3; w++)
        {
            var holder = Scenes.Child(go, "Wheel " + w);
            holder.transform.localPosition = new Vector3(w * 800 - 800, 0, 0);
            var wheel = window.wheels[w] = Scenes.Child(holder, "Wheel").AddComponent<LevelButtonsWheel>();
            wheel.levelSelectWindow = window;
            Button(holder, "Button Left", wheel, "OnPressRotateLeft");
            Button(holder, "Button Right", wheel, "OnPressRotateRight");
            window.stickers.Add(Sprite(holder, "sticker icon"));
            for (int l = 0; l < 10; l++)
            {
                var icon = Scenes.Child(wheel.gameObject, "Level " + (w * 10 + l));
                icon.transform.localPosition = Quaternion.Euler(0f, 0f, 36f * l) * new Vector3(0f, 300f, 0f);
                icon.AddComponent<PolygonCollider2D>().points = new[] { new Vector2(-60, -60), new Vector2(60, -60), new Vector2(60, 60), new Vector2(-60, 60) };
                icon.AddComponent<UIButton>();
                var level = window.levelIcons[w * 10 + l] = icon.AddComponent<LevelSelectIcon>();
                level.iconLock = Sprite(icon, "Lock");
                level.iconUnlocked = Sprite(icon, "Open");
                level.iconCompleteWithHelp = Sprite(icon, "Complete With Help");
                level.iconFullComplete = Sprite(icon, "Full Complete");
            }
        }
        menu.windows.Add(new MainMenu.GameSelectWindow { type = MainMenu.eWindow.MEMORY_LEVEL_SELECT, go = go });
        Button(root, "Shop", menu, "OpenShop");
        Button(root, "Options", menu, "OpenOptions");
        Button(root, "Creative", menu, "OpenCreativeLocation");
        var mascot = Scenes.Child(root, "Zenrivia");
        mascot.AddComponent<MainMenuIdleCheck>().Set("_target", mascot.transform);
        mascot.AddComponent<MainMenuZenriviaAnimationConditions>();
        return menu;
    }

    /// <summary>The window prefabs the game loads by name.</summary>
    public static void RegisterWindows()
    {
        Window("Window Parent Control", go =>
        {
            var gate = go.AddComponent<ParentControlWindow>();
            gate.digitLabels = new[] { Label(go, "Hundreds"), Label(go, "Tens"), Label(go, "Units") };
            gate.textInput = Label(go, "Input");
            go.AddComponent<Keyboard>().Set("_field", gate.textInput).Set("_parentControlWindow", gate);
        });
        Window("Window Options", go =>
        {
            var options = go.AddComponent<OptionsWindow>();
            foreach (var name in new[] { "Sfx", "Music" })
            {
                var slider = Scenes.Child(go, name).AddComponent<UISlider>();
                slider.onChange.Add(new EventDelegate(options, "OnVolume" + name + "Change"));
                options.Set("_slider" + name + "Volume", slider);
            }
            options.Set("_versionId", Label(go, "Version")).Set("_deviceId", Label(go, "Device Id"));
            Button(go, "Close", options, "Close");
        });
        Window("Window Buy Block Of Minigames", go => Buy(go, go.AddComponent<BuyMinigamesWindow>()));
        Window("Window Unlock Minigames", go => Buy(go, go.AddComponent<UnlockMinigamesWindow>()));
        Window("Window Buy All Stickers", go => Button(go, "Buy", go.AddComponent<BuyAllStickersWindow>(), "PurchaseClick"));
        Window("Window Unlock Sticker", go =>
        {
            var unlock = go.AddComponent<UnlockStickerWindow>();
            unlock.spriteSticker = Sprite(go, "Sticker");
            Button(go, "Buy", unlock, "PurchaseClick");
            Button(go, "Play", unlock, "PlayMiniGameClick");
        });
    }

    private static void Window(string name, Action<GameObject> build)
    {
        Host.RegisterResource(name, Host.Prefab(name, build));
    }

    private static void Buy(GameObject go, UnlockMinigamesWindow window)
    {
        window.icons = new[] { Scenes.Child(go, "Pack 1 Icon"), Scenes.Child(go, "Pack 2 Icon") };
        Button(go, "Buy", window, "PurchaseClick");
    }

    /// <summary>The number the open parental gate shows, read back from its words.</summary>
    public static int GateNumber()
    {
        var gate = Object.FindObjectOfType<ParentControlWindow>();
        int number = 0;
        string[] places = { "First", "Second", "Third" };
        for (int i = 0; i < 3; i++)
            number = number * 10 + Enumerable.Range(i == 1 ? 2 : 1, i == 1 ? 7 : 8).Single(d =>
                SmartLocalization.LanguageManager.Instance.GetTextValue("UI.ParentalGate." + places[i] + "Digit." + d) == gate.digitLabels[i].text);
        return number;
    }

    /// <summary>Types the number on the gate's keyboard with the digit keys, two frames per key.</summary>
    public static void Type(int number)
    {
        foreach (char c in number.ToString())
        {
            Host.Tap(KeyCode.Alpha0 + (c - '0'));
            Host.Step(2);
        }
    }

    /// <summary>The text of the info window on show, or null.</summary>
    public static string Info()
    {
        var info = Object.FindObjectsOfType<InfoWindow>().FirstOrDefault(i => i.gameObject.activeInHierarchy);
        return info != null ? info.labelMessage.text : null;
    }
}
