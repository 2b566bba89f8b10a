using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;
using static MenuScenes;
using Level = CoreData.eLevelStatus;

public class CreativeTests : GameTest
{
    /// <summary>
    /// A drag that ends this far above a strip sticker lands on the background.
    /// </summary>
    private static readonly Vector3 Up = new Vector3(0f, 2f, 0f);

    private static List<StickerDragDropItem> Strip(CreativeLocation location)
    {
        return Get<List<StickerDragDropItem>>(location, "scrollStickers");
    }

    /// <summary>Each placed sticker's number, place (to the pixel) and depth.</summary>
    private static List<(int, float, float, int)> Layout(CreativeLocation location)
    {
        // Positions are rounded so that small float drift after reloading the layout does not
        // break the equality.
        return location.Stickers.OrderBy(s => s.numSticker).Select(s =>
            (s.numSticker, Mathf.Round(s.transform.localPosition.x), Mathf.Round(s.transform.localPosition.y), s.sprite.depth)).ToList();
    }

    private static bool IsPng(byte[] bytes, int width, int height)
    {
        var texture = new Texture2D(2, 2);
        // The first four bytes must be the PNG signature. LoadImage then sets the texture's size
        // from the image, so the starting 2x2 does not matter.
        return bytes.Take(4).SequenceEqual(new byte[] { 0x89, 0x50, 0x4E, 0x47 }) && texture.LoadImage(bytes)
            && texture.width == width && texture.height == height;
    }

    [Fact]
    public void ABackgroundChosenInTheCarouselOpensTheLocationOnIt()
    {
        Carousel();
        // Without the backgrounds pack, the carousel stops before this background.
        Assert.Null(Find("Background 4"));
        var first = Find("Background 0").transform;
        var second = Find("Background 1").transform;
        // The drag ends one spacing beyond the first background, on the side away from the second.
        // With the first at x = 0 and the second at x = 3, it ends at -3, which scrolls the
        // carousel by one.
        Ngui.Drag(first.gameObject, 2 * first.position - second.position);
        Host.Run(1f);
        var location = PlayLocation();
        Assert.Equal(1, CoreData.Instance.nActiveLevel);
        Assert.Equal("background 1", location.background.mainTexture.name);

        Ngui.Click(Find("Back"));
        Until<CarouselBackgrondsScroll>("CreativeBackSelect");
        Ngui.Click(Find("Back"));
        Until<MainMenu>(Scenes.MainMenu);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheExtraBackgroundsShowWithTheBackgroundsPack()
    {
        Carousel(() => CoreData.Instance.SavePurchases(new List<StoreManager.ePurchase> { StoreManager.ePurchase.BACKS_PACK1 }));
        Assert.NotNull(Find("Background 4"));
        Assert.NotNull(Find("Background 6"));
    }

    [Fact]
    public void StickersDraggedOntoTheBackgroundStayThereAcrossVisits()
    {
        Carousel();
        var location = PlayLocation();
        var a = Strip(location)[0];
        var b = Strip(location)[1];
        Ngui.Drag(a.gameObject, a.transform.position + Up + Vector3.left);
        Ngui.Drag(b.gameObject, b.transform.position + Up);
        Assert.Equal(new[] { a, b }, location.Stickers);
        // A sticker placed later is drawn above the earlier one.
        Assert.Equal((0, 1), (a.sprite.depth, b.sprite.depth));
        Ngui.Drag(a.gameObject, a.transform.position + Vector3.right * 0.5f);
        // Moving a placed sticker again brings it to the top.
        Assert.Equal((1, 0), (a.sprite.depth, b.sprite.depth));
        var placed = Layout(location);

        // The game starts again: the layout comes back from creativeLocationsData.dat.
        Ngui.Click(Find("Back"));
        Until<CarouselBackgrondsScroll>("CreativeBackSelect");
        // Destroying CoreData makes the next location load read the saved file instead of memory.
        Object.DestroyImmediate(GameObject.Find("CoreData"));
        location = PlayLocation();
        Assert.Equal(placed, Layout(location));
        Assert.True(File.Exists(Application.persistentDataPath + "/creativeLocationsData.dat"));

        // A placed sticker dropped back on the strip leaves the location, and the saved location
        // data follows.
        Ngui.Drag(location.Stickers[0].gameObject, Find("Strip").transform.position);
        Assert.Equal(new[] { -9 }, location.Stickers.Select(s => s.numSticker));
        Assert.Equal(new[] { -9 }, CoreData.Instance.GetLocationData(0).numStickers);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ALockedStickerStaysInTheStripAndLeadsToItsGame()
    {
        Carousel(() =>
        {
            CoreData.Instance.SetLevelStatus(CoreData.eMiniGame.PUZZLE, 0, Level.COMPLETE_WITH_HELP);
            CoreData.Instance.SetLevelStatus(CoreData.eMiniGame.PUZZLE, 1, Level.COMPLETE_WITHOUT_HELP);
        });
        var location = PlayLocation();
        var memory = Strip(location)[10];
        var wagons = Strip(location)[11];
        Assert.Equal(("1_2", "2_2", "3_0"), (memory.sprite.spriteName, wagons.sprite.spriteName, Strip(location)[12].sprite.spriteName));
        // A locked sticker dragged up is not placed.
        Ngui.Drag(memory.gameObject, memory.transform.position + Up);
        Assert.Empty(location.Stickers);

        Ngui.Click(wagons.gameObject);
        Host.Step();
        Ngui.Click(Find("Play"));
        Host.Step();
        Assert.NotNull(Find("Pack 1 Icon"));

        // Clicking a locked sticker opens a window for its game, and Play there leads to the
        // menu's level selection.
        Ngui.Click(memory.gameObject);
        Host.Step();
        Assert.Equal("1_0", Find("Sticker").GetComponent<UISprite>().spriteName);
        Ngui.Click(Find("Play"));
        Until<MainMenu>(Scenes.MainMenu);
        Assert.Equal(Object.FindObjectOfType<LevelSelectWindow>().gameObject, WindowManager.Instance.activeWindow);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void APhotoTakenWithTheCameraIsSavedAndOpensAsABackground()
    {
        Carousel();
        Ngui.Click(Find("Take Photo"));
        Host.Run(0.5f);
        Assert.Equal(1001, Device.PermissionRequests.Last().RequestCode);
        Ngui.Click(Find("Shutter"));
        Host.Step();
        Ngui.Click(Find("OK"));
        Host.Step();
        // The photo is saved as a PNG at the full camera size.
        Assert.True(IsPng(File.ReadAllBytes(PhotoManager.PhotoName()), 1280, 800));
        Assert.NotNull(Find("Photo 0"));

        var location = PlayLocation();
        Assert.Equal(7, CoreData.Instance.nActiveLevel);
        Assert.Equal((1280, 800), (location.background.mainTexture.width, location.background.mainTexture.height));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AShotWhileTheCameraSwitchesGivesAPhotoAndTheNextStillFillsTheDialog()
    {
        Carousel();
        Ngui.Click(Find("Take Photo"));
        Host.Run(0.5f);
        Ngui.Click(Find("Switch"));
        Host.Step();
        // The other camera is not up yet: the shot is the blank square frame.
        Ngui.Click(Find("Shutter"));
        Host.Step();
        var photo = Find("Photo").GetComponent<UITexture>();
        Assert.Equal((400, 400), (photo.width, photo.height));
        Ngui.Click(Find("OK"));
        Host.Run(3f);

        Ngui.Click(Find("Take Photo"));
        Host.Run(0.5f);
        Ngui.Click(Find("Shutter"));
        Host.Step();
        // The next shot fills the same dialog at the camera's size, and no error message appears.
        Assert.Equal((640, 400), (photo.width, photo.height));
        Assert.Null(Info());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ACameraRefusedSaysSoAndTakesNoPhoto()
    {
        Carousel();
        Device.UserGrants = false;
        Ngui.Click(Find("Take Photo"));
        Host.Run(0.5f);
        Assert.Equal(Text("UI.Info.NoCameraPermission"), Info());
        Assert.Null(Find("Camera Preview"));
        Assert.False(File.Exists(PhotoManager.PhotoName()));
    }

    [Fact]
    public void AScreenshotOfTheLocationGoesToTheGallery()
    {
        Carousel();
        PlayLocation();
        Ngui.Click(Find("Screenshot"));
        Host.Step();
        Ngui.Click(Find("Save"));
        Host.Run(0.5f);
        Assert.Equal(1002, Device.PermissionRequests.Last().RequestCode);
        Assert.True(IsPng(Device.SavedScreenshots.Single(), 1280, 800));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AScreenshotRefusedOrNotSavedSaysSo()
    {
        Carousel();
        PlayLocation();
        // The first pass refuses the permission. The second grants it, but the save fails. Each
        // shows its own message.
        foreach (var (grants, message) in new[] { (false, "UI.Info.NoStoragePermission"), (true, "UI.Info.PhotoError") })
        {
            Device.UserGrants = grants;
            Device.ScreenshotSaves = false;
            Ngui.Click(Find("Screenshot"));
            Host.Step();
            Ngui.Click(Find("Save"));
            Host.Run(0.5f);
            Assert.Equal(Text(message), Info());
        }
        // Neither pass saves a screenshot, since saving is off for both.
        Assert.Empty(Device.SavedScreenshots);
    }
}
