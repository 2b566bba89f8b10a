/*
 * Queues analytics events with IxroLixMain and flushes them on a countdown that restarts at
 * sendInteval seconds, and also right after a successful purchase. The static Instance builds a
 * persistent GameObject on first use unless the application is quitting, and Awake keeps one
 * registered component. Init returns an empty observable whose subscription runs
 * StartApplicationEvent, which initialises IxroLixMain, counts sessions and queues a login or
 * registration event. creativeSessionId and gameSessionId are static Unix-second stamps set by the
 * creative-location and minigame start events and attached to the events that follow them.
 */
using System;
using System.Collections.Generic;
using IxroLix;
using UniRx;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// Persistent analytics singleton; events are queued with IxroLixMain and flushed every sendInteval
/// seconds, and at once after a successful purchase.
/// </summary>
public class GVStatistics : InitableBehaviour
{
    private static GVStatistics instance;
    /// <summary>
    /// Set on quit so that Instance stops building a new GameObject while the application closes
    /// and returns the existing reference or null instead.
    /// </summary>
    private static bool isShuttingDown;
    /// <summary>
    /// Seconds between timed flushes; time counts down from this value.
    /// </summary>
    private float sendInteval = 35f;
    private float time = 0f;
    /// <summary>
    /// Unix-second stamp of the last StartMiniGameEvent, shared by all instances because it is
    /// static; 0 until a minigame starts.
    /// </summary>
    private static long gameSessionId = 0;
    
    public static GVStatistics Instance
    {
        get
        {
            // Creates the object with this component attached; Unity runs its Awake at once, which
            // registers it and marks it DontDestroyOnLoad.
            if(instance == null && !isShuttingDown)
            {
                instance = new GameObject("GVStatistics", typeof(GVStatistics)).GetComponent<GVStatistics>();
            }
            return instance;
        }
    }

    private string appAlias
    {
        get { return "YOUR_APP_ALIAS"; }
    }

    private string appSecret
    {
        get { return "YOUR_APP_SECRET"; }
    }

    private void Awake()
    {
        
        // A second copy removes only this component, leaving the first instance registered.
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
        // Starting the countdown full puts the first flush one interval after Awake rather than on
        // the first frame.
        time = sendInteval;
    }

    private void Update()
    {
        // Uses scaled frame time, so the countdown halts while Time.timeScale is 0.
        time -= Time.deltaTime;
        if (time < 0)
        {
            SendData();
        }
    }

    private void SendData()
    {
        // Resetting here means a purchase-triggered flush also pushes the next timed flush a full
        // interval away.
        time = sendInteval;
        IxroLixMain.Flush();
    }

    private void OnApplicationQuit()
    {
        // Marks shutdown before queuing the exit event; no flush is called from this path.
        isShuttingDown = true;
        ExitApplicationEvent();
    }

    private void StartApplicationEvent()
    {
        // Per-device session counter kept in PlayerPrefs: the first launch reads 0, stores 1 and
        // gets the session id Session1.
        int nSession = PlayerPrefs.GetInt("nSession", 0);
        nSession++;
        PlayerPrefs.SetInt("nSession", nSession);
        PlayerPrefs.Save();
        IxroLixMain.Init(appAlias, appSecret, 5f);
        IxroLixMain.SetUserId(WebManager.Id);
        IxroLixMain.SetSessionId("Session" + nSession);
        // The registeredUser flag chooses between a LOGIN event for a returning device and a
        // one-time REGISTRATION event.
        bool existUser = PlayerPrefs.GetInt("registeredUser", 0) == 1;
        if (existUser)
        {
            // Times are read back from strings; a missing key falls back to the current Unix time.
            // last_login_time still holds the previous launch's value here, because it is
            // overwritten only after this branch.
            IxroLixMain.AddEvent("LOGIN", new Dictionary<string, object>
            {
                { "registration_time", Int64.Parse(PlayerPrefs.GetString("registration_time", UnixTimestamp().ToString())) },
                { "last_login_time", Int64.Parse(PlayerPrefs.GetString("last_login_time", UnixTimestamp().ToString())) },
                { "browser", String.Empty },
                { "OS", SystemInfo.operatingSystem },
                { "resolution", Screen.width+"x"+Screen.height },
                { "gender", "M" },
                { "age", "5" },
                { "expLevel", 1 },
                { "friendsCount", 0 },
                { "appFriendsCount", 0 },
                { "referer", null }
            });
        }
        else
        {
            // Registration time is written once, on the first launch that finds no registeredUser
            // flag.
            PlayerPrefs.SetInt("registeredUser", 1);
            PlayerPrefs.SetString("registration_time", UnixTimestamp().ToString());
            IxroLixMain.AddEvent("REGISTRATION", new Dictionary<string, object>
            {
                { "referer", null }
            });
        }
        // Written after the event so the next launch reports this launch as its last login.
        PlayerPrefs.SetString("last_login_time", UnixTimestamp().ToString());
        PlayerPrefs.Save();

    }

    /// <summary>
    /// Whole seconds since the Unix epoch in UTC; the long cast truncates the fraction, so 1.9 s
    /// past a second boundary yields the lower second.
    /// </summary>
    public static long UnixTimestamp()
    {
        System.TimeSpan t = System.DateTime.Now.ToUniversalTime() -
                            new System.DateTime(1970, 1, 1);
        return (long) t.TotalSeconds;
    }

    /// <summary>
    /// Set by OpenCreativeLocationBackSelectEvent and attached to the later creative-location
    /// events; it keeps its initial value until that first call.
    /// </summary>
    private static string creativeSessionId = string.Empty;
	///
	///1.1 EVENT OPEN LOCATION FROM BACK_SELECT
	///

    public void OpenCreativeLocationBackSelectEvent()
	{
        // Each back-select opening starts a new creative session id, which the following location,
        // photo, sticker, screenshot and exit events reuse.
        creativeSessionId = UnixTimestamp().ToString();
        IxroLixMain.AddEvent("OPEN_CREATIVE_LOCATION_BACK_SELECT", 
            new Dictionary<string, object> { { "creativeSessionId", creativeSessionId } });
	}

	///
	///1.2 EVENT OPEN LOCATION FROM SCROLL_MAIN_MENU
	///

    public void OpenCreativeLocationEvent(int nBack)
	{
		IxroLixMain.AddEvent("OPEN_CREATIVE_LOCATION",
		                         new Dictionary<string, object> { { "numBack", nBack }, { "creativeSessionId", creativeSessionId } });
	}

	///
	///2 EVENT TAKING A PHOTO
	///

    public void MakePhotoEvent()
    {
        IxroLixMain.AddEvent("MAKE_PHOTO", new Dictionary<string, object> { { "creativeSessionId", creativeSessionId } });
	}

	///
	///3 USING A STICKER
	///

	public void UseStickerEvent(int nSticker, int nBack)
	{
		IxroLixMain.AddEvent("USE_STICKER",
		                   	new Dictionary<string, object> { { "numSticker", nSticker },
		                                      { "numBack", nBack }, { "creativeSessionId", creativeSessionId } });
	}

	///
	///4 OPEN BUY ALL STICKERS
	///

	public void OpenWindowBuyAllStickersEvent()
	{
		IxroLixMain.AddEvent ("OPEN_WINDOW_BUY_ALL_STICKERS", new Dictionary<string, object> { { "0", 0 } });
	}

	///
	///5 START PURCHASE
	///

	public void StartPurchaseEvent(String sProduct, int price, string currency, long purchaseStartTime, bool fromShop)
	{
		IxroLixMain.AddEvent("START_PURCHASE", new Dictionary<string, object> { { "product", sProduct }, { "price", price }, { "currency", currency }, { "purchaseStartTime", purchaseStartTime }, { "fromShop", fromShop } });
	}

	///
	///6 SUCCESS BUY ANY PRODUCT
	///

    public void SuccessPurchaseEvent(String sProduct, long purchaseStartTime)
	{
        IxroLixMain.AddEvent("SUCCESS_PURCHASE", new Dictionary<string, object> { { "product", sProduct }, { "purchaseStartTime", purchaseStartTime } });
	    // Flushes immediately, so a completed purchase is sent without waiting for the timer, and
	    // the timer restarts.
	    SendData();
	}
	///
	///7 FAIL BUY ANY PRODUCT
	///

    public void DenyPurchaseEvent(String sProduct, long purchaseStartTime)
	{
        IxroLixMain.AddEvent("DENY_PURCHASE", new Dictionary<string, object> { { "product", sProduct }, { "purchaseStartTime", purchaseStartTime } });
	}
	///
	///8 EVENT OF SAVE SCREENSHOT
	///

	public void SaveScreenshotEvent(int nBack, List<int> numStickers)
	{
		IxroLixMain.AddEvent("SAVE_SCREENSHOT", new Dictionary<string, object> { { "numBack", nBack }, { "numStickers", numStickers }, { "creativeSessionId", creativeSessionId } });
	}

	///
	///9 EVENT OF EXIT CREATION LOCATION
	///

    public void ExitFromCreativeLocationEvent()
	{
		IxroLixMain.AddEvent("EXIT_FROM_CREATIVE_LOCATION", new Dictionary<string, object> { { "creativeSessionId", creativeSessionId } });
	}

	///
	///10 SELECT PACK OF MINIGAMES
	///

	public void OpenPackOfMiniGamesEvent(int nPack, string sMinigame)
	{
		IxroLixMain.AddEvent ("OPEN_PACK_OF_MINIGAMES", new Dictionary<string, object> { { "numPack", nPack }, { "minigame", sMinigame } });
	}

	///
	///11 EXIT PACK OF MINIGAMES
	///

	public void ExitFromPackOfMiniGamesEvent(int nPack, string sMinigame)
	{
		IxroLixMain.AddEvent ("EXIT_FROM_PACK_OF_MINIGAMES", new Dictionary<string, object> { { "numPack", nPack }, { "minigame", sMinigame } });
	}

	///
	///12 OPEN BUY PACK OF MINIGAMES
	///
	
	public void OpenWindowBuyPackOfMiniGamesEvent(int nPack)
	{
		IxroLixMain.AddEvent ("OPEN_WINDOW_BUY_PACK_OF_MINIGAMES", new Dictionary<string, object> { { "numPack", nPack } });
	}

	///
	///13 START MINIGAME
	///

    public enum eStartMinigameLocation
	{
        MAIN_MENU,
		NEXT_LEVEL,
		RESTART_LEVEL
	};

    public void StartMiniGameEvent(String sMinigame, int nLevel, string levelStatus, eStartMinigameLocation location)
	{
	    // A new id is stamped on each start; tutorial, hint, complete and exit events reuse it
	    // until the next start.
	    gameSessionId = UnixTimestamp();
		IxroLixMain.AddEvent ("START_MINIGAME", new Dictionary<string, object> { { "minigame", sMinigame }, { "numLevel", nLevel }, { "levelStatus", levelStatus },
		                                                         { "location", location.ToString() }, { "gameSessionId", gameSessionId } });
	}

	///
	///14 COMPLETE TUTORIAL
	///

	public void TutorialCompleteEvent(String sMinigame)
	{
		IxroLixMain.AddEvent ("TUTORIAL_COMPLETE", new Dictionary<string, object> { { "minigame", sMinigame }, { "gameSessionId", gameSessionId } });
	}

	///
	///15 USE TUTORIAL SKIP
	///

	public void TutorialSkipEvent(String sMinigame)
	{
		IxroLixMain.AddEvent ("SKIP_TUTORIAL", new Dictionary<string, object> { { "minigame", sMinigame }, { "gameSessionId", gameSessionId } });
	}

	///
	///16 USE TUTORIAL SHOW BUTTON
	///

	public void TutorialShowClickEvent(String sMinigame)
	{

        // The level comes from CoreData here rather than from a parameter, unlike UseHintEvent.
        int nLevel = CoreData.Instance.nActiveLevel;
		IxroLixMain.AddEvent ("TUTORIAL_SHOW_CLICK", new Dictionary<string, object> { { "minigame", sMinigame }, { "numLevel", nLevel }, { "gameSessionId", gameSessionId } });
	}

	///
	///17 EVENT OF USE HINT
	///

	public void UseHintEvent(String sMinigame, int nLevel)
	{
		IxroLixMain.AddEvent ("USE_GAME_HINT", new Dictionary<string, object> { { "minigame", sMinigame }, { "numLevel", nLevel }, { "gameSessionId", gameSessionId } });
	}

	///
	///18 COMPLETE LEVEL
	///

    public void CompleteGameEvent(String sMinigame, int nLevel, bool useHint)
	{
	    // Sent as 1 or 0 rather than as a bool.
	    int nhint = useHint ? 1 : 0;
		IxroLixMain.AddEvent ("COMPLETE_GAME", new Dictionary<string, object> { { "minigame", sMinigame }, { "numLevel", nLevel }, { "useHint", nhint }, { "gameSessionId", gameSessionId } });
	}

	///
	///19 EXIT FROM LEVEL
	///

    public void ExitFromGameEvent(String sMinigame, int nLevel)
	{
		IxroLixMain.AddEvent ("EXIT_FROM_GAME", new Dictionary<string, object> { { "minigame", sMinigame }, { "numLevel", nLevel }, { "gameSessionId", gameSessionId } });
	}

	///
	///20 EXIT APPLICATION
	///

	public void ExitApplicationEvent()
	{
		IxroLixMain.AddEvent ("EXIT_APPLICATION", new Dictionary<string, object> { { "0", 0 } });
    }

	///
	///21 OPEN SETTINGS
	///

	public void OpenSettingsEvent()
	{
		IxroLixMain.AddEvent ("OPEN_SETTINGS", new Dictionary<string, object> { { "0", 0 } });
	}

	///
	///22 RESTORE PURCHASES
	///

	public void RestorePurchasesEvent()
	{
		IxroLixMain.AddEvent ("RESTORE_PURCHASES", new Dictionary<string, object> { { "0", 0 } });
	}
	///
	///TEMPLATE  GAME EVENT
	///

	public void TempleteEvent()
	{
		IxroLixMain.AddEvent ("OPEN_CREATIVE_LOCATION", new Dictionary<string, object> { { "0", 0 } });
	}

    /// <summary>
    /// The stream completes at once with no values; DoOnSubscribe runs StartApplicationEvent on
    /// every subscription, so subscribing twice counts two sessions.
    /// </summary>
    public override IObservable<Unit> Init()
    {
        return Observable
            .Empty<Unit>()
            .DoOnSubscribe(StartApplicationEvent);
    }
}
