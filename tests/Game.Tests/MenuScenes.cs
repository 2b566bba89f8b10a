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
        // video or nothing. (A banner would hold that transition until skipped, which these tests never do.)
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
        return Until<T>(scene);
    }

    /// <summary>Runs frames until the scene is up and the fade is over.</summary>
    public static T Until<T>(string scene) where T : Component
    {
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

    /// <summary>A button whose click calls the method of a script of type T on it.</summary>
    public static T Button<T>(GameObject parent, string name, string method) where T : MonoBehaviour
    {
        var go = Button(parent, name);
        var script = go.AddComponent<T>();
        go.GetComponent<UIButton>().onClick.Add(new EventDelegate(script, method));
        return script;
    }

    /// <summary>The "Shop" scene: a price button per product, restore, back, support and review.</summary>
    public static void Shop()
    {
        var root = Scenes.UiRoot();
        var shop = root.AddComponent<ShopWindow>();
        shop.scrollButtons = Enum.GetValues(typeof(StoreManager.ePurchase)).Cast<StoreManager.ePurchase>().Select(p =>
        {
            var button = Button(root, p.ToString()).AddComponent<ShopButtonPurchase>();
            button.purchase = p;
            button.label = Label(button.gameObject, "Price");
            return button;
        }).ToList();
        Button(root, "Restore", shop, "RestorePurchasesClick");
        Button(root, "Back", shop, "BackClick");
        Button<SupportButton>(root, "Support", "SupportClick");
        Button<LeaveFeedBackButton>(root, "Review", "LeaveReviewClick");
    }

    /// <summary>Boots, then opens the background carousel from the menu's creative button.</summary>
    public static CarouselBackgrondsScroll Carousel(Action progress = null)
    {
        Boot(progress);
        Host.RegisterScene("CreativeBackSelect", BackSelect);
        Host.RegisterScene("CreativeLocation", Location);
        Ngui.Click(Find("Creative"));
        return Until<CarouselBackgrondsScroll>("CreativeBackSelect");
    }

    /// <summary>Plays the background centred in the carousel.</summary>
    public static CreativeLocation PlayLocation()
    {
        Ngui.Click(Find("Play"));
        return Until<CreativeLocation>("CreativeLocation");
    }

    /// <summary>The NGUI root whose camera is the scene's main camera.</summary>
    private static GameObject MainCameraRoot()
    {
        var root = Scenes.UiRoot();
        root.transform.Find("Camera").gameObject.tag = "MainCamera";
        return root;
    }

    /// <summary>The "CreativeBackSelect" scene: a carousel of seven backgrounds (the last three only
    /// with the backgrounds pack) and the photo element, play and back, the camera with its shutter
    /// and switch, and the photo dialog.</summary>
    public static void BackSelect()
    {
        var root = MainCameraRoot();
        var carousel = root.AddComponent<CarouselBackgrondsScroll>();
        var view = Scenes.Child(root, "Scroll View");
        view.AddComponent<UIPanel>();
        var grid = Scenes.Child(view, "Grid").AddComponent<UIGrid>();
        grid.cellWidth = 400f;
        grid.hideInactive = true;
        grid.gameObject.AddComponent<UICenterOnChild>();
        var elements = Enumerable.Range(0, 8).Select(i =>
        {
            var go = Scenes.Child(grid.gameObject, i < 7 ? "Background " + i : "Photo 1");
            go.AddComponent<UIPanel>().baseClipRegion = new Vector4(0f, 0f, 400f, 300f);
            go.AddComponent<BoxCollider2D>().size = new Vector2(400f, 300f);
            go.AddComponent<UIDragScrollView>();
            return go.AddComponent<BackScrollElement>().Set("_uiTexture", go.AddComponent<UITexture>());
        }).ToList();
        elements[7].gameObject.SetActive(false);

        var preview = Scenes.Child(root, "Camera Preview");
        var camera = Scenes.Child(root, "Photo Manager").AddComponent<PhotoManagerWebCamera>();
        var photos = camera.gameObject.AddComponent<PhotoManager>();
        camera.Set("_webCamera", preview)
            .Set("_webCameraTexture", preview.AddComponent<UITexture>())
            .Set("_changeCameraTexture", Button(preview, "Switch", photos, "ChangeCamera").AddComponent<UITexture>());
        Button(preview, "Shutter", camera, "TurnOffCamera");
        preview.SetActive(false);
        var dialog = Scenes.Child(root, "Photo Dialog").AddComponent<PhotoDialog>();
        dialog.uiTexture = Scenes.Child(dialog.gameObject, "Photo").AddComponent<UITexture>();
        dialog.uiTexture.width = 640;
        dialog.uiTexture.height = 400;
        Button(dialog.gameObject, "OK", dialog, "OnOK");
        dialog.gameObject.SetActive(false);

        carousel.Set("_scrollView", view.AddComponent<UIScrollView>())
            .Set("_scrollElements", elements.Take(7).ToList())
            .Set("_grid", grid)
            .Set("_btnPhoto", Button(root, "Take Photo", carousel, "TakePhoto"))
            .Set("_photoManager", photos)
            .Set("_photoScrollElement", elements[7])
            .Set("_photoDialog", dialog)
            .Set("_hideIfNotBought", elements.Skip(4).Take(3).ToList());
        Button(root, "Play", carousel, "PlayClick");
        Button(root, "Back", carousel, "Back");
    }

    /// <summary>The "CreativeLocation" scene: the background, the sticker strip along the bottom
    /// (ten free stickers, then one for Memory and one for Wagons, each locked until ten levels are
    /// won, and one for Puzzle, until two are), the buy-all button, the screenshot button and dialog, the drag root and the loader blocker.</summary>
    public static void Location()
    {
        var root = MainCameraRoot();
        new GameObject("Loader Blocker").AddComponent<LoaderBlocker>();
        Scenes.Child(root, "Surface").AddComponent<UIDragDropRoot>();
        var location = root.AddComponent<CreativeLocation>();
        location.background = Scenes.Child(root, "Background").AddComponent<UITexture>();
        location.scrollGO = Scenes.Child(root, "Strip");
        location.scrollGO.transform.localPosition = new Vector3(-1500f, -1500f, 0f);
        var view = Scenes.Child(location.scrollGO, "Scroll View");
        view.AddComponent<UIPanel>();
        var scroll = view.AddComponent<UIScrollView>();
        var content = Scenes.Child(view, "Content");
        location.scrollableContentSprite = content.AddComponent<UISprite>();
        content.AddComponent<BoxCollider2D>();
        var border = Scenes.Child(location.scrollGO, "Top Border").AddComponent<UISprite>();
        border.transform.localPosition = new Vector3(0f, 100f, 0f);

        var sticker = Button(content, "Sticker");
        sticker.AddComponent<UIDragScrollView>().scrollView = scroll;
        var item = sticker.AddComponent<StickerDragDropItem>();
        item.sprite = sticker.AddComponent<UISprite>();
        item.creativeLocation = location;
        item.scrollTopBorder = border;
        item.restriction = UIDragDropItem.Restriction.Vertical;
        location.scrollSticker = item;
        location.btnBuyAllStickers = Button(content, "Buy All Stickers", location, "BuyAllStickers").AddComponent<UISprite>();
        location.stickersData = new List<CreativeLocation.StickerData>
        {
            new CreativeLocation.StickerData { miniGame = CoreData.eMiniGame.MEMORY, maxLevel = 10 },
            new CreativeLocation.StickerData { miniGame = CoreData.eMiniGame.WAGONS, maxLevel = 10 },
            new CreativeLocation.StickerData { miniGame = CoreData.eMiniGame.PUZZLE, maxLevel = 2 }
        };

        var shot = Scenes.Child(root, "Screenshot Dialog");
        location.screenshotDialog = shot.AddComponent<ScreenshotDialog>();
        location.screenshotDialog.uiTexture = Scenes.Child(shot, "Screenshot").AddComponent<UITexture>();
        Button(shot, "Save", location.screenshotDialog, "OnOK");
        shot.SetActive(false);
        Button(root, "Screenshot", location, "TakeScreenShot");
        Button(root, "Back", location, "BackToMenu");
    }

    /// <summary>Passes the parental gate on show, as a parent would, and runs a moment.</summary>
    public static void PassGate(float seconds = 2f)
    {
        Host.Step();
        Type(GateNumber());
        Host.Run(seconds);
    }

    public static string Text(string key) { return SmartLocalization.LanguageManager.Instance.GetTextValue(key); }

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
                Text("UI.ParentalGate." + places[i] + "Digit." + d) == gate.digitLabels[i].text);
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

    /// <summary>The text of the info window on top, or null.</summary>
    public static string Info()
    {
        var window = WindowManager.Instance.activeWindow;
        var info = window != null ? window.GetComponent<InfoWindow>() : null;
        return info != null ? info.labelMessage.text : null;
    }
}
