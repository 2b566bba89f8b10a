using System.IO;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using NormeNo;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Pointer = StandIn.Pointer;

public class AdTests : GameTest
{
    private const string Shop = "Shop";
    private const string Link = "https://store.example/apps/details?id=com.example.othergame";

    /// <summary>
    /// Starts the program with the parental gate's window, a plain shop and Memory scene, and runs
    /// until the banner pictures are cached and the ad SDK has loaded.
    /// </summary>
    private static MainMenu Boot()
    {
        // Pictures left by an earlier test would make Cached() positive at once, so Boot would
        // return before this run's downloads finish.
        foreach (var file in Directory.Exists(CacheFolder) ? Directory.GetFiles(CacheFolder) : new string[0])
            File.Delete(file);
        Host.RegisterScene(Shop, () => { });
        Host.RegisterScene("Memory", () => { });
        // The gate window gets three digit labels, an input label and a Keyboard whose private
        // _field and _parentControlWindow are set, so typed digits reach the gate.
        Host.RegisterResource("Window Parent Control", Host.Prefab("Window Parent Control", go =>
        {
            var gate = go.AddComponent<ParentControlWindow>();
            gate.digitLabels = Enumerable.Range(0, 3).Select(i => Scenes.Child(go, "Digit " + i).AddComponent<UILabel>()).ToArray();
            gate.textInput = Scenes.Child(go, "Input").AddComponent<UILabel>();
            go.AddComponent<Keyboard>().Set("_field", gate.textInput).Set("_parentControlWindow", gate);
        }));
        var menu = Play.Boot();
        // Fails the test if no banner picture is cached within 10 seconds.
        Assert.True(Host.RunUntil(() => Cached() > 0, 10f));
        Host.Run(2f);
        return menu;
    }

    /// <summary>
    /// The banner picture cache. PictureCache keeps the folder of the first test run in the process
    /// (a static readonly that the per-test reset cannot renew), so each test here empties it first.
    /// </summary>
    private static string CacheFolder
    {
        // Reads the private static field by reflection, so renaming it in PictureCache breaks
        // every test here.
        get { return (string)typeof(PictureCache).GetField("CacheFolder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
    }

    private static int Cached() { return Directory.Exists(CacheFolder) ? Directory.GetFiles(CacheFolder).Length : 0; }

    /// <summary>Reads the number the gate spells out and types it, or one with a wrong last digit.</summary>
    private static void AnswerGate(bool right = true)
    {
        var gate = Object.FindObjectOfType<ParentControlWindow>();
        // Each pair is the key part and the smallest digit that position may show; Range(start, 9
        // - start) gives start..8, e.g. 2 gives 2, 3, …, 8.
        var parts = new[] { ("FirstDigit", 1), ("SecondDigit", 2), ("ThirdDigit", 1) };
        for (int i = 0; i < 3; i++)
        {
            // First throws if no localized word matches the label, so a label outside that range
            // fails the test here.
            int digit = Enumerable.Range(parts[i].Item2, 9 - parts[i].Item2)
                .First(d => ("UI.ParentalGate." + parts[i].Item1 + "." + d).Localize() == gate.digitLabels[i].text);
            // A wrong answer changes only the last digit to d % 8 + 1, e.g. 8 becomes 1 and 3
            // becomes 4, so it always differs and stays within 1..8.
            Host.Tap(KeyCode.Alpha0 + (right || i < 2 ? digit : digit % 8 + 1));
            Host.Step(2);
        }
    }

    /// <summary>The banner view NormeNoMain was given, on the fade overlay (inactive between fades).</summary>
    private static NguiAd Ad { get { return Get<GameObject>(NormeNoMain.Instance, "_preinstantiatedBanner").GetComponent<NguiAd>(); } }

    /// <summary>
    /// The banner counts as shown while its _adImage object is active.
    /// </summary>
    private static bool BannerUp { get { return Get<GameObject>(Ad, "_adImage").activeSelf; } }

    /// <summary>
    /// Arrival also waits for the fade to end, so a test never acts in mid-transition.
    /// </summary>
    private static bool Arrived(string scene) { return SceneManager.GetActiveScene().name == scene && !SceneFadeTransition.Fading; }

    private static int Impressions { get { return Server.TrackingHits.Count(h => h.Kind == "show"); } }

    /// <summary>Loads the scene as the game's buttons do; runs until it is up or an ad shows.</summary>
    private static void Go(string scene, bool throughGate = false)
    {
        // Counted beforehand so that any newly shown video ends the wait below.
        int videos = Ads.Shown.Count;
        if (throughGate)
        {
            // The shop opens from the menu, which puts up the gate; only a right answer lets the
            // load go on.
            Object.FindObjectOfType<MainMenu>().OpenShop();
            AnswerGate();
        }
        else SceneFadeTransition.LoadLevel(scene);
        Assert.True(Host.RunUntil(() => Arrived(scene) || BannerUp || Ads.Shown.Count > videos, 10f));
    }

    private static void SkipBanner()
    {
        Host.Run(0.5f);
        Pointer.Click(Get<GameObject>(Ad, "_skipButton"));
        Assert.True(Host.RunUntil(() => !BannerUp && !SceneFadeTransition.Fading, 5f));
    }

    /// <summary>Taps the banner picture, a button that calls NguiAd.OnBannerClick as the overlay's does.</summary>
    private static void ClickBanner()
    {
        var banner = Get<UITexture>(Ad, "_bannerImage").gameObject;
        banner.AddComponent<BoxCollider>();
        banner.AddComponent<UIButton>().onClick.Add(new EventDelegate(Ad, "OnBannerClick"));
        Host.Run(0.5f);
        Ngui.Click(banner);
        Host.Step();
    }

    [Fact]
    public void EnteringTheShopShowsTheBannerThenAVideoAndTheTransitionWaitsForEach()
    {
        // Videos may show on every entry, interstitials are off, and show_first lets the first run
        // get one.
        Server.AdConfig = "{\"show_video_interval\":0,\"show_interstitial_interval\":-1,\"show_first\":\"true\"}";
        Boot();
        Go(Shop, throughGate: true);
        Assert.True(BannerUp);
        // While the banner is up the transition scene stays active, even after three seconds.
        Host.Run(3f);
        Assert.Equal(Scenes.Transition, SceneManager.GetActiveScene().name);
        SkipBanner();
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));

        Go(Scenes.MainMenu);
        Assert.True(Arrived(Scenes.MainMenu));
        Go(Shop, throughGate: true);
        // The second entry gets a skippable video instead of a banner, and the transition again
        // waits for it.
        Assert.Equal(new[] { Appodeal.SKIPPABLE_VIDEO }, Ads.Shown);
        Host.Run(1f);
        Assert.Equal(Scenes.Transition, SceneManager.GetActiveScene().name);
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));
        // Only the banner's show is tracked by the server; the video adds no hit.
        Assert.Equal(1, Impressions);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheMenuGetsAnAdOnEveryThirdMinigameExitNotFromTheShopAndOnlyBannersOnceAllIsBought()
    {
        Server.BannerConfig = "{\"show_banner_interval\":0}";
        Server.AdConfig = "{\"show_video_interval\":0,\"show_interstitial_interval\":-1,\"show_first\":\"true\"}";
        Boot();
        // Only the third exit from Memory to the menu brings up the banner.
        for (int exit = 1; exit <= 3; exit++)
        {
            Go("Memory");
            Go(Scenes.MainMenu);
            Assert.Equal(exit == 3, BannerUp);
        }
        Host.Run(1.5f);
        Host.Tap(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => Arrived(Scenes.MainMenu), 5f));

        // Entering the shop from there gets the one video.
        Go(Shop, throughGate: true);
        Assert.Single(Ads.Shown);
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));
        Go(Scenes.MainMenu);
        Assert.True(Arrived(Scenes.MainMenu));

        // Each pack is approved by the fake store and then bought; the wait ends once CoreData
        // records it.
        foreach (var pack in new[] { StoreManager.ePurchase.MINIGAME_PACK1, StoreManager.ePurchase.MINIGAME_PACK2, StoreManager.ePurchase.BACKS_PACK1 })
        {
            Store.Approve(StoreManagerUtility.InAppIds[pack]);
            StoreManager.Instance.Purchase(pack, null, null, null);
            Assert.True(Host.RunUntil(() => CoreData.Instance.IsPurchased(pack), 10f));
        }
        // With every pack bought, each shop visit still shows the banner but no further video, so
        // impressions come to three: the menu banner and two shop banners.
        for (int visit = 0; visit < 2; visit++)
        {
            Go(Shop, throughGate: true);
            Assert.True(BannerUp);
            SkipBanner();
            Go(Scenes.MainMenu);
        }
        Assert.Single(Ads.Shown);
        Assert.Equal(3, Impressions);
    }

    [Fact]
    public void TheCrossPromoBannerOpensItsLinkBehindTheParentalGate()
    {
        // Banner set "4" holds one https link and one ftp link; the single cached picture and the
        // single tracked show are banner "1".
        Server.SetBanners("4", ("1", Link), ("2", "ftp://bad.example/page"));
        Boot();
        Go(Shop, throughGate: true);
        Assert.True(BannerUp);
        Assert.Equal(1, Cached());
        Assert.True(Host.RunUntil(() => Impressions == 1, 5f));
        Assert.Equal(new TrackingHit("show", "4", "1"), Server.TrackingHits.Single());
        Assert.Equal(320, Get<UITexture>(Ad, "_bannerImage").mainTexture.width);

        // The link opens only after the gate is answered, and the click is then tracked for the
        // same banner.
        ClickBanner();
        AnswerGate();
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));
        Assert.Equal(Link, Host.OpenedUrls.Single());
        Assert.True(Host.RunUntil(() => Server.TrackingHits.Contains(new TrackingHit("click", "4", "1")), 5f));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void AWrongGateAnswerClosesTheBannerUnopenedAndTheNextShowTakesTheOtherBanner()
    {
        Server.BannerConfig = "{\"show_banner_interval\":0}";
        Server.SetBanners("4", ("1", Link), ("2", Link + "2"));
        Boot();
        // Both pictures are cached before the shop so either banner can be chosen.
        Assert.True(Host.RunUntil(() => Cached() == 2, 5f));
        Go(Shop, throughGate: true);
        ClickBanner();
        // The banner stays up after a wrong answer and an info window shows the wrong-number
        // message; Escape then reaches the shop without opening any URL.
        AnswerGate(right: false);
        Host.Step();
        Assert.True(BannerUp);
        Assert.Equal("UI.Info.ParentControlWrongNumber".Localize(), WindowManager.Instance.activeWindow.GetComponent<InfoWindow>().labelMessage.text);
        Host.Tap(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));
        Assert.Empty(Host.OpenedUrls);

        Go(Scenes.MainMenu);
        // The next visit has neither banner nor video; the one after shows banner "2", so the
        // tracked ids run "1" then "2".
        Go(Shop, throughGate: true);
        Assert.True(Arrived(Shop) && Ads.Shown.Count == 0);
        Go(Scenes.MainMenu);
        Go(Shop, throughGate: true);
        Assert.True(BannerUp);
        Assert.True(Host.RunUntil(() => Impressions == 2, 5f));
        Assert.Equal(new[] { "1", "2" }, Server.TrackingHits.Select(h => h.BannerId));
    }

    [Fact]
    public void ShowTimesOfBannersWithADashInTheirIdsOutlastARestart()
    {
        for (int run = 0; run < 2; run++)
        {
            // The second run restarts the program, and its show of "a-2" proves the show time of
            // "a-1" was kept across the restart despite the dash in its id.
            if (run > 0) Restart();
            Server.BannerConfig = "{\"show_banner_interval\":0}";
            Server.SetBanners("4", ("a-1", Link), ("a-2", Link + "2"));
            Boot();
            Go(Shop, throughGate: true);
            Assert.True(BannerUp);
            Assert.True(Host.RunUntil(() => Impressions == 1, 5f));
            Assert.Equal(run == 0 ? "a-1" : "a-2", Server.TrackingHits.Single().BannerId);
        }
    }

    [Fact]
    public void TheAdConfigIsKeptTheSdkStartsWithTheEnabledTypesAndAFirstRunGetsNoVideo()
    {
        Server.AdConfig = "{\"show_video_interval\":0,\"show_interstitial_interval\":-1,\"show_first\":\"false\"}";
        Boot();
        // With videos on and interstitials off, the SDK starts with the two video types only.
        Assert.Equal(Appodeal.SKIPPABLE_VIDEO | Appodeal.NON_SKIPPABLE_VIDEO, Ads.Initialized);
        // The default of 99 proves each value was written; show_first "false" is kept as 0.
        Assert.Equal(new[] { 0, -1, 0 }, new[] { "appodeal.video_interval", "appodeal.interstitial_interval", "appodeal.show_first_time" }.Select(k => PlayerPrefs.GetInt(k, 99)));

        Go(Shop, throughGate: true);
        SkipBanner();
        Assert.True(Host.RunUntil(() => Arrived(Shop), 5f));
        Go(Scenes.MainMenu);
        // The second visit still has no video, as the first run is denied one.
        Go(Shop, throughGate: true);
        Assert.True(Arrived(Shop));
        Assert.Empty(Ads.Shown);
        Assert.Empty(Host.Errors);
    }
}
