/*
 * Startup tests: the boot chain, the aspect-ratio block, the contacts-permission flow, reading
 * saves back, corrupt saves, merging progress with the server and pushing it, statistics events,
 * reminders, and scaling by device type. WindowText polls the window on top for an InfoWindow and
 * returns its text. Pushed checks whether any request went to player/push. EventFiles lists the
 * events stored on disk. Sent flattens the entries of every statistics batch the server received.
 * Tests start the game through SceneManager or Play.Boot and then advance game time with Host.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;
using Status = CoreData.eLevelStatus;

public class StartupTests : GameTest
{
    private const string Account = "player@example.com";

    [Fact]
    public void TheBootChainReachesTheMainMenuWithThePlayersAccount()
    {
        Server.Start();
        Device.AccountName = "player@example.com";
        // The accounts permission is granted beforehand, so the boot takes the player id from the
        // account name.
        Device.GrantedPermissions.Add(PermissionProvider.GetAccountsPermission);
        Scenes.Register();

        SceneManager.LoadScene(Scenes.Boot);
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null, 30f));
        Host.Run(1f);

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Equal("player@example.com", CoreData.Instance.GetPlayerData().playerId);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void UnsupportedScreenShapeBlocksPlayUntilTheScreenFits()
    {
        var blockWindow = new GameObject("Block Window");
        blockWindow.SetActive(false);
        // The block window starts inactive. The default screen keeps it hidden, 1280x1024 and
        // 800x1280 show it, and 1920x1080 hides it again.
        Spawn<IncorrectAspectRatio>("IncorrectAspectRatio", c => c.Set("_blockWindow", blockWindow));
        Host.Step();
        Assert.False(blockWindow.activeSelf);

        Host.ScreenWidth = 1280;
        Host.ScreenHeight = 1024;
        Host.Step();
        Assert.True(blockWindow.activeSelf);

        Host.ScreenWidth = 800;
        Host.ScreenHeight = 1280;
        Host.Step();
        Assert.True(blockWindow.activeSelf);

        Host.ScreenWidth = 1920;
        Host.ScreenHeight = 1080;
        Host.Step();
        Assert.False(blockWindow.activeSelf);
    }

    /// <summary>The text of the window on top, once one shows within the time; else null.</summary>
    private static string WindowText(float seconds = 5f)
    {
        InfoWindow info = null;
        // The lambda stores the window on every poll. If none appears in time, RunUntil's result
        // is ignored and null comes back; ?. also covers there being no active window.
        Host.RunUntil(() => (info = WindowManager.Instance.activeWindow?.GetComponent<InfoWindow>()) != null, seconds);
        return info?.labelMessage.text;
    }

    private static bool Pushed() { return Server.Requests.Any(r => r.Url.EndsWith("player/push")); }

    [Fact]
    public void OnAFirstRunWithoutTheContactsPermissionARefusalFallsBackToTheAndroidId()
    {
        Server.Start();
        // The user refuses every permission request.
        Device.UserGrants = false;
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Boot);

        // The ask window appears before any request is made.
        Assert.Equal("UI.Info.AskContactPermission".Localize(), WindowText());
        // Pausing and resuming while it shows sends no request and pushes nothing.
        Host.Pause(true);
        Host.Pause(false);
        Host.Run(1f);
        Assert.Empty(Device.PermissionRequests);
        Assert.False(Pushed());

        // Escape closes the ask window. That brings exactly one request, for the accounts
        // permission, and the refusal then shows the decline window while the menu is not yet
        // loaded.
        Host.Tap(KeyCode.Escape);
        Host.Step(2);
        Assert.Equal(PermissionProvider.GetAccountsPermission, Device.PermissionRequests.Single().Permissions.Single());
        Assert.Equal("UI.Info.DeclineContactPermission".Localize(), WindowText());
        Assert.Null(Object.FindObjectOfType<MainMenu>());

        Host.Tap(KeyCode.Escape);
        // After the second Escape, the menu loads and the server gets data under the device's
        // Android id. That id also becomes WebManager.Id, and the ask is remembered in
        // preferences.
        Assert.True(Host.RunUntil(() => Object.FindObjectOfType<MainMenu>() != null && Server.PlayerData(Device.AndroidId) != null, 30f));
        Assert.Equal(Device.AndroidId, WebManager.Id);
        Assert.True(PlayerPrefs.HasKey("AskPermissionForContactsForSave"));
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void SavedProgressIsReadBackForThePlayerOrElseTheFirstEntry()
    {
        Play.Boot();
        var data = CoreData.Instance;
        data.SetLevelStatus(CoreData.eMiniGame.PUZZLE, 3, Status.COMPLETE_WITH_HELP);
        data.WinSticker(7);
        data.SavePurchases(new[] { StoreManager.ePurchase.STICKERS }.ToList());
        AudioManager.SetMusicVolume(0.25f);
        data.SavePlayerData();
        var location = new CoreData.LocationData { numLocation = 2, numStickers = { 5, 6 }, posX = { 1, 2 }, posY = { 3, 4 }, depth = { 1, 2 } };
        data.creativeLocationsData.locations.Add(location);
        data.SaveCreativeLocationsData();
        // The second save drops sticker 6, and the read-back shows only 5, so the later save
        // replaced the earlier one.
        location.numStickers.RemoveAt(1);
        data.SaveCreativeLocationsData();

        // Both accounts read the same saved entry, whose playerId stays Account.
        foreach (var account in new[] { Account, "someone.else@example.com" })
        {
            Device.AccountName = account;
            // Destroying the object makes the next CoreData.Instance build a new one, which must
            // read back what was saved.
            Object.DestroyImmediate(CoreData.Instance.gameObject);
            var read = CoreData.Instance.GetPlayerData();
            Assert.Equal(Account, read.playerId);
            Assert.Equal(Status.COMPLETE_WITH_HELP, CoreData.Instance.GetLevelStatus(CoreData.eMiniGame.PUZZLE, 3));
            Assert.True(read.bMemoryTutorialComplete && CoreData.Instance.IsStickerWon(7) && CoreData.Instance.IsPurchased(StoreManager.ePurchase.STICKERS));
            Assert.Equal(0.25f, read.musicVolume);
            Assert.Equal(new[] { 5 }, CoreData.Instance.GetLocationData(2).numStickers);
        }
    }

    [Fact]
    public void ACorruptSaveLetsTheGameStartAfreshAndSaveAgain()
    {
        // Both save files are overwritten with text that is not valid save data before boot.
        // Play.Boot must still start and save fresh data without errors.
        File.WriteAllText(Application.persistentDataPath + "/playerData.dat", "cut short");
        File.WriteAllText(Application.persistentDataPath + "/creativeLocationsData.dat", "cut short");
        Play.Boot();
        Assert.Equal(Account, Play.Saved().playerId);
        Assert.True(Play.Saved().bMemoryTutorialComplete);
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheServersProgressIsMergedAtStartAndTheResultPushedOnPauseAndEveryMinute()
    {
        var saved = CoreData.Instance.GetPlayerData();
        saved.playerId = Account;
        saved.bMemoryTutorialComplete = true;
        saved.numWonStickers.Add(1);
        saved.memoryLevelStatuses[0] = Status.COMPLETE_WITHOUT_HELP;
        CoreData.Instance.Save();
        Object.DestroyImmediate(CoreData.Instance.gameObject);
        // 3 + 27 gives 30 statuses for the memory levels on the server.
        var statuses = new[] { "COMPLETE_WITH_HELP", "COMPLETE_WITH_HELP", "OPEN" }.Concat(Enumerable.Repeat("LOCKED", 27));
        Server.SetPlayerData(Account, "{\"bMemoryTutorialComplete\":false,\"bPuzzleTutorialComplete\":true,\"numWonStickers\":[1,5],"
            + "\"memoryLevelStatuses\":[" + string.Join(",", statuses.Select(s => "\"" + s + "\"")) + "]}");

        Play.Boot(tutorialsDone: false);
        Assert.True(Host.RunUntil(Pushed, 10f));

        Object.DestroyImmediate(CoreData.Instance.gameObject);
        var data = CoreData.Instance;
        // The merge keeps the local COMPLETE_WITHOUT_HELP for level 0 over the server's
        // COMPLETE_WITH_HELP, and takes levels 1 to 3 from the server. A tutorial done on either
        // side counts as done, and the stickers become 1 and 5 with no duplicate 1.
        Assert.Equal(new[] { Status.COMPLETE_WITHOUT_HELP, Status.COMPLETE_WITH_HELP, Status.OPEN, Status.LOCKED }, data.GetPlayerData().memoryLevelStatuses.Take(4));
        Assert.True(data.IsTutorialComplete(CoreData.eMiniGame.MEMORY) && data.IsTutorialComplete(CoreData.eMiniGame.PUZZLE));
        Assert.Equal(new[] { 1, 5 }, data.GetPlayerData().numWonStickers);
        Assert.Equal("COMPLETE_WITHOUT_HELP", (string)Server.PlayerData(Account)["memoryLevelStatuses"][0]);

        data.SetLevelStatus(CoreData.eMiniGame.MEMORY, 3, Status.OPEN);
        // Pausing pushes the new level 3 status. Another 61 seconds must bring at least one more
        // push.
        Host.Pause(true);
        Assert.True(Host.RunUntil(() => (string)Server.PlayerData(Account)["memoryLevelStatuses"][3] == "OPEN", 10f));
        int pushes = Server.Requests.Count(r => r.Url.EndsWith("player/push"));
        Host.Run(61f);
        Assert.True(Server.Requests.Count(r => r.Url.EndsWith("player/push")) > pushes);
        Assert.Empty(Host.Errors);
    }

    private static string[] EventFiles() { return Directory.GetFiles(Application.persistentDataPath + "/events"); }

    private static JObject[] Sent() { return Server.StatisticsBatches.SelectMany(b => b["entries"]).Cast<JObject>().ToArray(); }

    [Fact]
    public void StatisticsEventsAreSignedStoredAndSentToTheServerInBatches()
    {
        Play.Boot();
        Assert.True(Host.RunUntil(() => Sent().Length > 0, 40f));
        Host.Step(5);

        var events = Sent();
        var registration = events.First();
        Assert.Equal(new object[] { "REGISTRATION", Account, "Session1", "YOUR_APP_ALIAS" },
            new object[] { (string)registration["type"], (string)registration["user"], (string)registration["session"], (string)registration["application"] });
        Assert.Contains(events, e => (string)e["type"] == "TUTORIAL_COMPLETE" && (string)e["data"]["minigame"] == "MEMORY");
        foreach (var e in events)
        {
            // The signature is the lowercase hex MD5 of application alias, user, session, type,
            // timestamp and secret, joined in that order.
            var signed = Encoding.ASCII.GetBytes("YOUR_APP_ALIAS" + e["user"] + e["session"] + e["type"] + e["timestamp"] + "YOUR_APP_SECRET");
            Assert.Equal(Convert.ToHexString(MD5.HashData(signed)).ToLowerInvariant(), (string)e["sig"]);
        }
        // Once batches are sent, no event file is left on disk.
        Assert.Empty(EventFiles());
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void ALaterRunLogsInAndEventsWaitOnDiskWhileOffline()
    {
        // These preferences describe a registered user on session 4. The next run must send a
        // LOGIN for Session5 carrying the stored registration time as a long.
        PlayerPrefs.SetInt("nSession", 4);
        PlayerPrefs.SetInt("registeredUser", 1);
        PlayerPrefs.SetString("registration_time", "1500000000");
        Host.InternetReachable = false;
        Play.Boot(tutorialsDone: false);
        Host.Run(36f);
        // While offline, events wait in a single file and no batch reaches the server.
        Assert.Single(EventFiles());
        Assert.Empty(Server.StatisticsBatches);

        Host.InternetReachable = true;
        Assert.True(Host.RunUntil(() => Sent().Length > 0, 40f));
        var login = Sent().Single();
        Assert.Equal(new object[] { "LOGIN", "Session5", 1500000000L },
            new object[] { (string)login["type"], (string)login["session"], (long)login["data"]["registration_time"] });
        Assert.True(Host.RunUntil(() => EventFiles().Length == 0, 5f));
    }

    [Fact]
    public void FourRemindersAreScheduledOnTheDeviceBetweenNineAndNine()
    {
        Play.Boot();
        var now = DateTime.Now;
        // Sorting by delay lines the reminders up with days 1, 3, 7 and 21.
        var reminders = Device.Notifications.OrderBy(n => n.DelayMs).ToList();

        Assert.Equal(new[] { "UI.Notifications.FirstDay", "UI.Notifications.ThirdDay", "UI.Notifications.SeventhDay", "UI.Notifications.TwentyFirstDay" }
            .Select(k => k.Localize()), reminders.Select(n => n.Message));
        var days = new[] { 1, 3, 7, 21 };
        for (int i = 0; i < 4; i++)
        {
            var at = now.AddMilliseconds(reminders[i].DelayMs);
            // The hour range 9 to 20 means each reminder fires from 09:00 up to just before 21:00.
            Assert.InRange(at.Hour, 9, 20);
            // Each delay is allowed from one hour before to fourteen hours after whole days. For
            // day 3, that is 71 to 86 hours.
            Assert.InRange((at - now).TotalHours, days[i] * 24 - 1, days[i] * 24 + 14);
            Assert.Equal("UI.Notifications.Title".Localize(), reminders[i].Title);
        }
    }

    [Fact]
    public void PhonesScaleThePanelAndTabletsEnlargeTheButtons()
    {
        Device.IsTablet = false;
        UIPanelScaleByDeviceType Panel()
        {
            return Spawn<UIPanelScaleByDeviceType>("Panel", p =>
            {
                var button = Scenes.Child(p.gameObject, "Button");
                button.AddComponent<UISprite>();
                button.AddComponent<BoxCollider2D>().size = new Vector2(100, 50);
                button.AddComponent<UIButton>();
            });
        }
        var phone = Panel();
        Host.Step();
        // A phone scales the whole panel by 1.5.
        Assert.Equal(Vector3.one * 1.5f, phone.transform.localScale);

        Device.IsTablet = true;
        Object.DestroyImmediate(CoreData.Instance.gameObject);
        var tablet = Panel();
        Host.Step();
        // A tablet keeps the panel's scale and enlarges button colliders by 1.5, from 100x50 to
        // 150x75.
        Assert.Equal(Vector3.one, tablet.transform.localScale);
        Assert.Equal(new Vector2(150, 75), tablet.GetComponentInChildren<BoxCollider2D>().size);
    }
}
