/*
 * Tests for purchases through the menu, the shop and a sticker location, using the MenuScenes
 * helpers imported statically. Each purchase goes through a parental gate, and Info reads the
 * message window the result shows. Before Store.Approve for a product id, buying it fails; after
 * it, the purchase goes through. A successful purchase is then seen in CoreData, in
 * Store.Confirmed and in server validations. Most tests end by checking that Host.Errors stayed
 * empty.
 */
using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static MenuScenes;
using Purchase = StoreManager.ePurchase;

public class ShopTests : GameTest
{
    /// <summary>
    /// Purchase state is read from the CoreData singleton, the same place the game saves it.
    /// </summary>
    private static bool Bought(Purchase purchase) { return CoreData.Instance.IsPurchased(purchase); }

    /// <summary>Boots to the menu and enters the shop through its button and the parental gate.</summary>
    private static ShopWindow EnterShop()
    {
        Boot();
        // The scene is registered under "Shop" before the button is clicked, so the menu can load
        // it by that name.
        Host.RegisterScene("Shop", Shop);
        Ngui.Click(Find("Shop"));
        PassGate(0f);
        return Until<ShopWindow>("Shop");
    }

    [Fact]
    public void APackBoughtFromTheMenuUnlocksOnlyOnceTheStoreIsPaid()
    {
        Boot();
        Device.AccountName = null; // no Google account: a failed purchase says to add one
        // Single throws unless exactly one menu button is for WAGONS.
        var wagons = Object.FindObjectsOfType<MiniGameButton>().Single(b => b.miniGame == CoreData.eMiniGame.WAGONS);
        Ngui.Click(wagons.gameObject);
        Host.Step();
        Assert.NotNull(Find("Pack 1 Icon"));
        Ngui.Click(Find("Buy"));
        PassGate();
        // With no account and no approval, the purchase fails with the add-account message,
        // nothing is bought, and the button stays gray.
        Assert.Equal(Text("UI.Info.AddGoogleAccount"), Info());
        Assert.False(Bought(Purchase.MINIGAME_PACK1));
        Assert.Equal(Color.gray, wagons.GetComponent<UISprite>().color);

        Store.Approve("minigame1");
        Ngui.Click(wagons.gameObject);
        Host.Step();
        Ngui.Click(Find("Buy"));
        PassGate();
        Assert.True(Bought(Purchase.MINIGAME_PACK1));
        Assert.Equal(Color.white, wagons.GetComponent<UISprite>().color);
        // Only the second attempt reached the server: it holds exactly one validation, and that
        // one is valid.
        Assert.True(Server.Validations.Single().Valid);
        Assert.Equal(new[] { "minigame1" }, Store.Confirmed);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheShopShowsTheStoresPricesInRublesAndLeadsBack()
    {
        EnterShop();
        // The labels carry the store's own prices as formatted ruble text.
        Assert.Equal("Первый набор игр за 149,00 руб.", Find("MINIGAME_PACK1").GetComponentInChildren<UILabel>().text);
        Assert.Equal("Новые фоны за 75,00 руб.", Find("BACKS_PACK1").GetComponentInChildren<UILabel>().text);
        Ngui.Click(Find("Back"));
        Until<MainMenu>(Scenes.MainMenu);
        Assert.Empty(Host.Errors);

        // Offline, the shop loads with "..." where the price would be.
        Host.InternetReachable = false;
        Load<ShopWindow>("Shop");
        Assert.Equal("Первый набор игр за ...", Find("MINIGAME_PACK1").GetComponentInChildren<UILabel>().text);
    }

    [Fact]
    public void ABackgroundsPackBoughtInTheShopIsKeptAndNotSoldTwice()
    {
        EnterShop();
        Store.Approve("backpack1");
        Ngui.Click(Find("BACKS_PACK1"));
        Host.Run(2f);
        Assert.Equal(Text("UI.Info.BuyPacksSuccess"), Info());
        Assert.True(Bought(Purchase.BACKS_PACK1));
        // The TempData2 preference lists bought ids, each followed by a semicolon.
        Assert.Equal("backpack1;", PlayerPrefs.GetString("TempData2"));

        Ngui.Click(Find("BACKS_PACK1"));
        Host.Step();
        Assert.Equal(Text("UI.Info.ItemAlreadyPurchased"), Info());
        // A second click on a pack already bought only shows the already-purchased message; the
        // store still has one confirmation.
        Assert.Single(Store.Confirmed);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheShopRefusesOfflineAndSellsNoStickersToWhoWonThemAll()
    {
        EnterShop();
        Store.Approve("stickers");
        // Stickers 0 to 35 are all won, so an approved stickers purchase is still refused.
        for (int i = 0; i < 36; i++) CoreData.Instance.WinSticker(i);
        Ngui.Click(Find("STICKERS"));
        Host.Run(1f);
        Assert.Equal(Text("UI.Info.AlreadyHaveAllStickers"), Info());

        Host.InternetReachable = false;
        Ngui.Click(Find("MINIGAME_PACK2"));
        Host.Run(1f);
        Assert.Equal(Text("UI.Info.ErrorNoInternet"), Info());
        // The offline purchase is refused before the store, and so is the stickers one, so nothing
        // was confirmed.
        Assert.Empty(Store.Confirmed);
    }

    [Fact]
    public void RestoreBringsBackWhatTheStoreHolds()
    {
        EnterShop();
        Store.Approve("stickers");
        Ngui.Click(Find("Restore"));
        Host.Run(2f);
        Assert.Equal(Text("UI.Info.RestorePurchaseSuccess"), Info());
        Assert.True(Bought(Purchase.STICKERS));
        // Restore brings back only what the store holds: stickers were approved, pack 1 was not.
        Assert.False(Bought(Purchase.MINIGAME_PACK1));
        Assert.Equal(1, PlayerPrefs.GetInt("first_restore"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AnOwnedPackIsValidatedAgainWhenTheGameStartsWithoutItsData()
    {
        EnterShop();
        Store.Approve("minigame2");
        Ngui.Click(Find("MINIGAME_PACK2"));
        Host.Run(2f);
        Assert.True(Bought(Purchase.MINIGAME_PACK2));

        // The game starts again with its data gone: no saves, no preferences, the services anew.
        foreach (var name in new[] { "StoreManager", "IAPManager", "CoreData" })
            Object.DestroyImmediate(GameObject.Find(name));
        PlayerPrefs.DeleteAll();
        CoreData.DeleteSaveData();
        // With saves, preferences and service objects gone, the pack reads as not bought until the
        // menu starts again.
        Assert.False(Bought(Purchase.MINIGAME_PACK2));
        Load<MainMenu>(Scenes.MainMenu);
        Host.Run(1f);
        Assert.True(Bought(Purchase.MINIGAME_PACK2));
        // Two valid validations: one from the purchase, one from the restart that restored the
        // pack.
        Assert.Equal(2, Server.Validations.Count(v => v.Valid));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SupportAndReviewOpenTheirLinksOnlyPastTheGateAndOnline()
    {
        EnterShop();
        Ngui.Click(Find("Support"));
        Host.Step();
        // Typing whichever of 777 and 888 differs from the gate number makes the answer always
        // wrong.
        Type(GateNumber() == 888 ? 777 : 888);
        Assert.Equal(Text("UI.Info.ParentControlWrongNumber"), Info());
        Ngui.Click(Find("Support"));
        PassGate(0f);
        Ngui.Click(Find("Review"));
        PassGate(0f);
        // EscapeURL writes spaces as '+', so they are replaced by %20 in the mail subject. The
        // second link is the store page opened by Review.
        Assert.Equal(new[] { "mailto:Support@helpdesk.example?subject=" + WWW.EscapeURL(Text("UI.Shop.Support")).Replace("+", "%20") + "&body=",
            "market://details?id=com.example.kidsgame" }, Host.OpenedUrls);

        Host.InternetReachable = false;
        Ngui.Click(Find("Review"));
        Host.Step();
        // Offline, Review shows no gate at all, and no third link opens.
        Assert.Null(Object.FindObjectOfType<ParentControlWindow>());
        Assert.Equal(Text("UI.Info.ErrorNoInternet"), Info());
        Assert.Equal(2, Host.OpenedUrls.Count);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AllStickersBoughtInTheLocationUnlockEveryStickerThere()
    {
        Carousel();
        var location = PlayLocation();
        Assert.NotNull(Find("Buy All Stickers"));
        Store.Approve("stickers");
        Ngui.Click(Find("Buy All Stickers"));
        Host.Step();
        Ngui.Click(Find("Buy"));
        PassGate();
        Assert.Equal(Text("UI.Info.BuyAllStickersSuccess"), Info());
        Assert.True(Bought(Purchase.STICKERS));
        // Every sticker in the location's private scrollStickers list must be open after the
        // purchase.
        Assert.All(Get<System.Collections.Generic.List<StickerDragDropItem>>(location, "scrollStickers"), s => Assert.True(s.isOpen));
        Assert.Null(Find("Buy All Stickers"));
        Assert.Empty(Host.Errors);
    }
}
