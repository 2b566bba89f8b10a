/*
 * Tests for the Weather mini-game. Start assembles the scene and keeps the game, the street and
 * retry buttons and the character camera in fields that the helpers read. PutOn drags items from
 * the clothes list with Ngui. Worn reads the names of the clothes being worn, sorted, so outfits
 * can be compared without regard to order. TakeOffDrag presses on a bone's position as projected
 * by the character camera. Each test waits for WeatherGame.IsAlive through UntilPlaying before it
 * dresses the child, including after a retry.
 */
using System.Collections.Generic;
using System.Linq;
using MiniGames.Weather;
using StandIn;
using UnityEngine;
using Xunit;
using Slot = MiniGames.Weather.WeatherGame.eClothesType;

public class WeatherTests : GameTest
{
    /// <summary>
    /// These strings serve as object names, as each item's sName and as the entries of the clothes
    /// packs and levels, so each of those lookups matches on them.
    /// </summary>
    private const string Hat = "шапка", Cap = "кепка", Jacket = "куртка", Boots = "сапоги", Shirt = "футболка";

    /// <summary>
    /// Set by Start and read by PutOn, Worn and the tests after it.
    /// </summary>
    private WeatherGame _game;
    private GameObject _street, _retry;
    private Camera _characterCamera;

    /// <summary>
    /// The Weather scene: the clothes list (a template item in a grid in a scroll view), the street
    /// button, the character with its clothes and bones under its own camera, the preview character,
    /// the final scene with its retry button, and the level list (level 1: winter, hat, jacket and
    /// boots for a boy or a girl).
    /// </summary>
    private WeatherGame Start(int level)
    {
        Play.Boot();
        return _game = Play.MiniGame<WeatherGame>(CoreData.eMiniGame.WEATHER, level, () =>
        {
            var game = new GameObject("WeatherGame").AddComponent<WeatherGame>();
            var ui = Scenes.UiRoot("Weather UI");
            ui.AddComponent<UIDragDropRoot>();
            var scroll = Scenes.Child(ui, "Scroll View");
            scroll.AddComponent<UIPanel>();
            game.ScrollView = scroll.AddComponent<UIScrollView>();
            game.itemsContainer = Scenes.Child(scroll, "Grid").AddComponent<UIGrid>();
            // Moves the clothes grid 800 units to the right of the UI root, and PutOn drags each
            // item left from there.
            game.itemsContainer.transform.localPosition = new Vector3(800, 0, 0);
            var template = Scenes.Child(game.itemsContainer.gameObject, "Item");
            template.AddComponent<BoxCollider>().size = new Vector3(150, 150, 1);
            game.clothesItemUI = template.AddComponent<ClothesDragDropItem>().Set("_game", game);
            game.clothesItemUI.label = Scenes.Child(template, "Label").AddComponent<UILabel>();
            game.clothesItemUI.icon = Scenes.Child(template, "Icon").AddComponent<UISprite>();
            game.clothesItemUI.Hand = Scenes.Child(template, "Hand");
            game.clothesItemUI.spriteNames = new ClothesDragDropItem.SpriteName[0];
            game.uiItems = new List<ClothesDragDropItem>();
            game.weather = Scenes.Child(ui, "Weather").AddComponent<UITexture>();
            game.showLoupe = Scenes.Child(ui, "Loupe").transform;
            game.hideInTutorial = new GameObject[0];
            // The button calls WeatherGame.OnStreetButtonClick through an NGUI EventDelegate when
            // clicked.
            _street = Button(ui, "Street", new Vector3(1200, -1200, 0), game, "OnStreetButtonClick");

            _characterCamera = new GameObject("Character Camera").AddComponent<Camera>();
            _characterCamera.orthographic = true;
            // This orthographic camera sits at x = 100 and z = -10, looking along +z at the bones
            // that Bone places at x = 100, so TakeOffDrag's screen points fall on their colliders.
            _characterCamera.transform.position = new Vector3(100, 0, -10);
            // Only the main character gets wearable clothes. The preview character gets none.
            game.character = Character("Character", _characterCamera, Hat, Cap, Jacket, Boots, Shirt);
            foreach (var bone in new[] { "Head_bone", "Spine1_bone", "Knee_bone" })
                Scenes.Child(game.character.gameObject, bone).AddComponent<BoxCollider>().transform.position = Bone(bone);
            game.previewCharacter = Character("Preview", _characterCamera);

            var result = Scenes.Child(ui, "Result");
            _retry = Button(result, "Retry", new Vector3(-1200, -1200, 0), game, "Restart");
            game.weatherFinalScene = new GameObject("Final Scene").AddComponent<WeatherFinalScene>().Set("_character", game.character);
            game.weatherFinalScene.childController = game.character.childGO.GetComponent<ChildController>();
            game.weatherFinalScene.childPosition = game.weatherFinalScene.transform;
            // At the end of the animation the final scene hides the clothes list and shows
            // "Result", the parent of the retry button that the tests wait for.
            game.weatherFinalScene.uiItemsToDisbleBeforeAnimation = new[] { scroll };
            game.weatherFinalScene.uiItemsToEnableAfterAnimation = new[] { result };
            game.weatherFinalScene.uiTweenBeforeAnimation = game.weatherFinalScene.uiTweenAfterAnimation = new ITweenPosition[0];

            // Four clothes packs; the last one is exactly the winter outfit.
            string[][] packs = { new[] { Cap, Shirt }, new[] { Shirt }, new[] { Jacket }, new[] { Hat, Jacket, Boots } };
            game.clothesPacks = packs.Select(names => new WeatherGame.WeatherClothesPack { itemNames = names }).ToList();
            var levels = game.levelManager = new GameObject("Levels").AddComponent<LevelManagerWeather>();
            var winter = Scenes.Child(levels.gameObject, "Level 1").AddComponent<LevelWeather>();
            winter.weatherType = WeatherGame.eWeatherType.WINTER_COLD;
            // The winter outfit for both boy and girl is the set of character items named Hat,
            // Jacket and Boots.
            winter.levelBoyClothes = winter.levelGirlClothes = game.character.cItems.Where(c => new[] { Hat, Jacket, Boots }.Contains(c.sName)).ToList();
            winter.previewCharacter = game.previewCharacter;
            // The same winter level fills all 30 places and also serves as the tutorial level, so
            // any level index in range plays winter.
            levels.levels = Enumerable.Repeat(winter, 30).ToList();
            levels.tutorialLevel = winter;
            levels.cItems = levels.cPreviewItems = new ClothesItemWeatherMiniGame[0];

            new GameObject("WeatherTutorial").AddComponent<WeatherTutorial>().Set("_weatherGame", game)
                .Set("_hand", new GameObject("Hand")).Set("_scrollView", game.ScrollView);
        });
    }

    /// <summary>
    /// Gives x = 100 with y = 2 for the head, -2 for the knee and 0 for any other name (the spine).
    /// </summary>
    private static Vector3 Bone(string name) { return new Vector3(100, name == "Head_bone" ? 2 : name == "Knee_bone" ? -2 : 0, 0); }

    private static GameObject Button(GameObject parent, string name, Vector3 position, MonoBehaviour target, string method)
    {
        var go = Scenes.Child(parent, name);
        go.transform.localPosition = position;
        // A 200 × 100 collider gives NGUI's click something to hit at the button's local position.
        go.AddComponent<BoxCollider>().size = new Vector3(200, 100, 1);
        go.AddComponent<UIButton>().onClick.Add(new EventDelegate(target, method));
        return go;
    }

    /// <summary>A figure with its faces and default clothes; its wearable clothes (unisex) are named.</summary>
    private static WeatherCharacter Character(string name, Camera camera, params string[] clothes)
    {
        var character = new GameObject(name).AddComponent<WeatherCharacter>();
        character.characterCamera = camera;
        character.childGO = Scenes.Child(character.gameObject, "Child");
        var faces = character.childGO.AddComponent<ChildController>();
        faces.defaultObj = Scenes.Child(character.childGO, "Default").AddComponent<UITexture>();
        faces.hot = Scenes.Child(character.childGO, "Hot").AddComponent<UITexture>();
        faces.cold = Scenes.Child(character.childGO, "Cold").AddComponent<UITexture>();
        faces.correct_clothes = Scenes.Child(character.childGO, "Correct").AddComponent<UITexture>();
        faces.collision = Scenes.Child(character.childGO, "Collision").AddComponent<UITexture>();
        character.headBoyDefaultGO = Scenes.Child(character.childGO, "Head Boy");
        character.headGirlDefaultGO = Scenes.Child(character.childGO, "Head Girl");
        character.bodySingletGO = Scenes.Child(character.childGO, "Singlet");
        character.cItems = clothes.Select(c =>
        {
            var item = Scenes.Child(character.childGO, c).AddComponent<ClothesItemWeatherMiniGame>();
            item.gameObject.AddComponent<UISprite>();
            item.sName = c;
            item.sex = WeatherGame.eClothesSex.UNISEX;
            // Hat and Cap both go to HEAD, Jacket to BODY_OUTERWEAR, Boots to FOOTS, and any other
            // name, here Shirt, to BODY. Cap and Hat therefore compete for one slot.
            item.slots = new[] { c == Hat || c == Cap ? Slot.HEAD : c == Jacket ? Slot.BODY_OUTERWEAR : c == Boots ? Slot.FOOTS : Slot.BODY };
            return item;
        }).ToArray();
        return character;
    }

    private void PutOn(params string[] clothes)
    {
        foreach (var name in clothes)
        {
            // ByName finds the list item by its clothes name, and the item is dragged one unit to
            // the left.
            Ngui.Drag(_game.ByName(name).gameObject, new Vector3(-1, 0, 0));
            // Two frames pass after each drag before the next item is moved.
            Host.Step(2);
        }
    }

    /// <summary>
    /// Sorting with the same OrderBy that the expected arrays use makes the comparison independent
    /// of wear order.
    /// </summary>
    private string[] Worn { get { return _game.character.WearItems.Select(i => i.sName).OrderBy(n => n).ToArray(); } }

    /// <summary>
    /// Looks the game up afresh and fails if it is not alive within 5 seconds.
    /// </summary>
    private static void UntilPlaying() { Assert.True(Host.RunUntil(() => Object.FindObjectOfType<WeatherGame>().IsAlive, 5f)); }

    [Fact]
    public void DressingTheChildForTheWeatherAndGoingOutWinsTheLevel()
    {
        Start(0);
        UntilPlaying();
        PutOn(Cap, Jacket, Boots);
        Assert.Equal(new[] { Jacket, Cap, Boots }.OrderBy(n => n), Worn);

        // Out in a cap in winter: the result shows and nothing is saved; the player tries again.
        Ngui.Click(_street);
        // The retry button only becomes active after the final animation, which is allowed up to
        // 10 seconds.
        Assert.True(Host.RunUntil(() => _retry.activeInHierarchy, 10f));
        // A wrong outfit leaves the level OPEN, so no progress has been saved.
        Assert.Equal(CoreData.eLevelStatus.OPEN, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.WEATHER, 0));
        Ngui.Click(_retry);
        UntilPlaying();
        // After Restart the child starts again with nothing on.
        Assert.Empty(Worn);

        PutOn(Hat, Jacket, Boots);
        Ngui.Click(_street);
        Assert.True(Play.UntilWon(10f));
        Play.AssertWon(CoreData.eMiniGame.WEATHER);
    }

    [Fact]
    public void ClothesComeOffByDraggingAndTheHintSwapsAWrongItemForAMissingOne()
    {
        Start(0);
        UntilPlaying();
        PutOn(Cap, Jacket);

        // A short drag from the head puts the cap back; a long sideways one takes it off.
        TakeOffDrag(Bone("Head_bone"), 20);
        // A 20-pixel drag is too short to take the cap off.
        Assert.Contains(Cap, Worn);
        TakeOffDrag(Bone("Head_bone"), 200);
        Assert.Equal(new[] { Jacket }, Worn);
        // Once the cap is taken off, its item in the clothes list is visible again.
        Assert.True(_game.ByName(Cap).gameObject.activeInHierarchy);

        PutOn(Cap);
        // With the wrong cap back on, the test waits up to 25 seconds for the hint dialog to
        // appear on its own.
        Assert.True(Host.RunUntil(() => Play.UI.HintDialog.gameObject.activeSelf, 25f));
        Host.Run(1f);
        Host.Tap(KeyCode.Return);
        Host.Run(1f);
        Assert.True(Host.RunUntil(() => _game.IsAlive, 10f));
        // The hint swaps the cap for the hat and leaves the boots missing, so the outfit is just
        // Jacket and Hat.
        Assert.Equal(new[] { Jacket, Hat }.OrderBy(n => n), Worn);
    }

    /// <summary>Presses the mouse on a bone of the character and drags it sideways by so many pixels.</summary>
    private void TakeOffDrag(Vector3 bone, float pixels)
    {
        // Converting to Vector2 drops the screen depth, and the drag then runs horizontally from
        // that point.
        Vector2 from = _characterCamera.WorldToScreenPoint(bone);
        Play.Drag(new[] { from, from + new Vector2(pixels, 0) });
        // One frame lets the drop take effect before the test checks what is worn.
        Host.Step();
    }
}
