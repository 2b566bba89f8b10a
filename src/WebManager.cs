/*
 * Keeps the player's game progress in sync with a remote server by sending JSON bodies over HTTP.
 * Awake picks a platform tag and attaches the auth component. Init then authenticates and, on
 * success, pulls the stored player record. The pull reply is merged into local CoreData so
 * progress only ever grows, and after that pushes are allowed; they repeat every sendInterval
 * seconds and also run when the app pauses. The isSending, isRequesting and allowSendData flags,
 * with the static userAuthenticated, gate these requests so no push starts before authentication
 * and a handled pull reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenrivia;
using System.Text;

public class WebManager : InitableBehaviour {
    public enum ePlatform {
        IOS = 0,
        ANDROID = 1,
        WINDOWS = 2
    }
    /// <summary>
    /// Base address for both requests; the PUSH or PULL suffix is appended to it to form the push
    /// and pull endpoints.
    /// </summary>
    private const string URL = "http://app.example/mobile/web/index.php?r=player/";
    private const string PUSH = "push";
    private const string PULL = "pull";

    private IAuthManager authManager;
    private bool isSending;
    private bool isRequesting;
    /// <summary>
    /// Stays false until a pull reply has been handled, either merged or answered with error code
    /// 105, so no push is sent before the server's copy has been read.
    /// </summary>
    private bool allowSendData;

    /// <summary>
    /// Falls back to the device identifier only while no auth component exists yet, i.e. before
    /// Awake has run. RequestPlayerData uses this property, while SendStatistics reads
    /// _authManager.UserName directly.
    /// </summary>
    public static string Id {
        get {
            if (_authManager != null) return _authManager.UserName;
            Debug.LogWarning("Ask data before auth finished");
            return SystemInfo.deviceUniqueIdentifier;
        }
    }

    /// <summary>
    /// Seconds between pushes. It is passed to Invoke after each push finishes, so the next push
    /// starts that long after the previous response, not on a fixed clock.
    /// </summary>
    public int sendInterval = 60; // 1 min

    static private IAuthManager _authManager;
    /// <summary>
    /// Static and written only by Init's completion and error handlers; SendStatistics refuses to
    /// run while it is false.
    /// </summary>
    private static bool userAuthenticated;
    private static System.Func<System.Exception, IObservable<string>> apn;
    
    /// <summary>
    /// When false, Init skips authentication and pausing sends nothing, so no requests are ever
    /// made.
    /// </summary>
    public bool enable = true;

    /// <summary>
    /// Any runtime platform not matched in Awake's switch keeps this default tag.
    /// </summary>
    private ePlatform platform = ePlatform.ANDROID;

    private void Awake() {
        switch (Application.platform) {
            case RuntimePlatform.IPhonePlayer: platform = ePlatform.IOS; break;
            case RuntimePlatform.Android: platform = ePlatform.ANDROID; break;
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WindowsPlayer: platform = ePlatform.WINDOWS; break;
        }

        // Held in a static field so the static Id property can reach it. DontDestroyOnLoad keeps
        // this component, and any pending Invoke, alive across the scene reload that
        // ParseRequestResponse may trigger.
        _authManager = gameObject.AddComponent<AndroidAuthManager>();
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The returned stream completes whether or not authentication succeeds, because Catch turns an
    /// error into an empty sequence. DoOnCompleted sits before Catch, so the pull starts only on
    /// success.
    /// </summary>
    public override IObservable<Unit> Init() {
        if (enable) {
            return _authManager
                .Request()
                .DoOnCompleted(() => {
                    Debug.Log("Authentication successful");
                    userAuthenticated = true;
                    RequestPlayerData();
                })
                .Catch((System.Exception e) => {
                    Debug.LogError("Authentication FAILED");
                    userAuthenticated = false;
                    return Observable.Empty<string>();
                })
                .AsUnitObservable();
        } else
            return Observable.Empty<Unit>();
    }

    void OnApplicationPause(bool pauseStatus) {
        // Only the transition into pause sends a push, and it is still subject to SendStatistics'
        // gates.
        if (pauseStatus && enable)
            SendStatistics();
    }

    /// <summary>
    /// Builds {player:{platformType, platformId, data:{...}}} from the current CoreData. isSending
    /// is set here and cleared only when the coroutine ends, so overlapping pause and timer calls
    /// don't stack requests.
    /// </summary>
    private void SendStatistics() {
        if (isSending || !userAuthenticated || !allowSendData) return;
        isSending = true;

        CoreData.PlayerData pd = CoreData.Instance.GetPlayerData();
        var dataDict = new Dictionary<string, object>();

        dataDict.Add("bWagonsTutorialComplete", pd.bWagonsTutorialComplete);
        dataDict.Add("bMemoryTutorialComplete", pd.bMemoryTutorialComplete);
        dataDict.Add("bPuzzleTutorialComplete", pd.bPuzzleTutorialComplete);
        dataDict.Add("bObjectSearchComplete", pd.bObjectSearchComplete);
        dataDict.Add("bKitchenTutorialComplete", pd.bKitchenTutorialComplete);
        dataDict.Add("bProfessionsTutorialComplete", pd.bProfessionsTutorialComplete);
        dataDict.Add("bMazeTutorialComplete", pd.bMazeTutorialComplete);
        dataDict.Add("bWeatherTutorialComplete", pd.bWeatherTutorialComplete);
        dataDict.Add("bProfessionalHelpTutorialComplete", pd.bProfessionalHelpTutorialComplete);
        dataDict.Add("bWordTutorialComplete", pd.bWordTutorialComplete);
        dataDict.Add("bRightThingTutorialComplete", pd.bRightThingTutorialComplete);
        dataDict.Add("bCrosswalkTutorialComplete", pd.bCrosswalkTutorialComplete);

        dataDict.Add("wagonsLevelStatuses", pd.wagonsLevelStatuses);
        dataDict.Add("memoryLevelStatuses", pd.memoryLevelStatuses);
        dataDict.Add("puzzleLevelStatuses", pd.puzzleLevelStatuses);
        dataDict.Add("objectSearchLevelStatuses", pd.objectSearchLevelStatuses);
        dataDict.Add("kitchenLevelStatuses", pd.kitchenLevelStatuses);
        dataDict.Add("professionsLevelStatuses", pd.professionsLevelStatuses);
        dataDict.Add("mazeLevelStatuses", pd.mazeLevelStatuses);
        dataDict.Add("weatherLevelStatuses", pd.weatherLevelStatuses);
        dataDict.Add("professionalHelpLevelStatuses", pd.professionalHelpLevelStatuses);
        dataDict.Add("wordLevelStatuses", pd.wordLevelStatuses);
        dataDict.Add("rightThingLevelStatuses", pd.rightThingLevelStatuses);
        dataDict.Add("crosswalkLevelStatuses", pd.crosswalkLevelStatuses);
        dataDict.Add("numWonStickers", pd.numWonStickers);

        var playerDict = new Dictionary<string, object>{
            {"platformType", platform.ToString()},
            {"platformId", _authManager.UserName},
            {"data", dataDict}
        };

        var fullData = new Dictionary<string, object> { { "player", playerDict } };

        string jsonString = MiniJSON.Json.Serialize(fullData);
        StartCoroutine(WebSendStatistics(jsonString));
    }

    /// <summary>
    /// The request body is the raw UTF-8 JSON. The form is used here only as a source for the
    /// headers dictionary, which gets a JSON content type.
    /// </summary>
    private IEnumerator WebSendStatistics(string sData) {
        WWWForm form = new WWWForm();
        form.AddField("player", sData);
        var headers = form.headers;
        headers["Content-Type"] = "application/json"; 

        WWW www = new WWW(URL + PUSH, Encoding.UTF8.GetBytes(sData), headers); 
        
        yield return www; 

        // Any reply without a "{" counts as a failure and is only logged. There is no immediate
        // retry; the regular schedule below still runs.
        if (!www.text.Contains("{")) { 
            Debug.LogWarning("WebManager.WebSendStatistics() Error " + www.error + "\n" + www.texture);
        }

        // Cleared before scheduling, so the invoked call isn't rejected. Invoke by name makes
        // pushes loop indefinitely after success or failure, and each run re-checks the gates.
        isSending = false;
        Invoke("SendStatistics", sendInterval);
    }

    /// <summary>
    /// Expects {status, response:{player:{data:{...}}}}. With no status key it returns and pushes
    /// stay blocked. An error with code 105 unblocks pushes and sends local data at once. Any other
    /// error keeps pushes blocked.
    /// </summary>
    private void ParseRequestResponse(string response) {
        var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(response);

        if (!json.ContainsKey("status")) return;

        if ((string)json["status"] == "error") {
            var error = (Dictionary<string, object>)json["response"];
            if (System.Convert.ToInt32(error["code"]) == 105) {
                allowSendData = true;
                SendStatistics();
            }
            return;
        }

        var player = (Dictionary<string, object>)((Dictionary<string, object>)json["response"])["player"];
        var dataDict = (Dictionary<string, object>)player["data"];

        var pd = CoreData.Instance.GetPlayerData();

        // Each tutorial flag is merged by OR, so a tutorial done on either side stays done. For
        // example, local false and server true gives true, and local true and server false also
        // gives true. A missing key keeps the local value.
        pd.bWagonsTutorialComplete =
            dataDict.ContainsKey("bWagonsTutorialComplete")
            ? (pd.bWagonsTutorialComplete || (bool)dataDict["bWagonsTutorialComplete"])
            : pd.bWagonsTutorialComplete;

        pd.bMemoryTutorialComplete =
            dataDict.ContainsKey("bMemoryTutorialComplete")
            ? (pd.bMemoryTutorialComplete || (bool)dataDict["bMemoryTutorialComplete"])
            : pd.bMemoryTutorialComplete;

        pd.bPuzzleTutorialComplete =
            dataDict.ContainsKey("bPuzzleTutorialComplete")
            ? (pd.bPuzzleTutorialComplete || (bool)dataDict["bPuzzleTutorialComplete"])
            : pd.bPuzzleTutorialComplete;

        pd.bObjectSearchComplete =
            dataDict.ContainsKey("bObjectSearchComplete")
            ? (pd.bObjectSearchComplete || (bool)dataDict["bObjectSearchComplete"])
            : pd.bObjectSearchComplete;

        pd.bKitchenTutorialComplete =
            dataDict.ContainsKey("bKitchenTutorialComplete")
            ? (pd.bKitchenTutorialComplete || (bool)dataDict["bKitchenTutorialComplete"])
            : pd.bKitchenTutorialComplete;

        pd.bProfessionsTutorialComplete =
            dataDict.ContainsKey("bProfessionsTutorialComplete")
            ? (pd.bProfessionsTutorialComplete || (bool)dataDict["bProfessionsTutorialComplete"])
            : pd.bProfessionsTutorialComplete;

        pd.bMazeTutorialComplete =
            dataDict.ContainsKey("bMazeTutorialComplete")
            ? (pd.bMazeTutorialComplete || (bool)dataDict["bMazeTutorialComplete"])
            : pd.bMazeTutorialComplete;

        pd.bWeatherTutorialComplete =
            dataDict.ContainsKey("bWeatherTutorialComplete")
            ? (pd.bWeatherTutorialComplete || (bool)dataDict["bWeatherTutorialComplete"])
            : pd.bWeatherTutorialComplete;

        pd.bProfessionalHelpTutorialComplete =
            dataDict.ContainsKey("bProfessionalHelpTutorialComplete")
            ? (pd.bProfessionalHelpTutorialComplete || (bool)dataDict["bProfessionalHelpTutorialComplete"])
            : pd.bProfessionalHelpTutorialComplete;

        pd.bWordTutorialComplete =
            dataDict.ContainsKey("bWordTutorialComplete")
            ? (pd.bWordTutorialComplete || (bool)dataDict["bWordTutorialComplete"])
            : pd.bWordTutorialComplete;

        pd.bRightThingTutorialComplete =
            dataDict.ContainsKey("bRightThingTutorialComplete")
            ? (pd.bRightThingTutorialComplete || (bool)dataDict["bRightThingTutorialComplete"])
            : pd.bRightThingTutorialComplete;

        pd.bCrosswalkTutorialComplete =
            dataDict.ContainsKey("bCrosswalkTutorialComplete")
            ? (pd.bCrosswalkTutorialComplete || (bool)dataDict["bCrosswalkTutorialComplete"])
            : pd.bCrosswalkTutorialComplete;

        // Set only when a level status rose or a sticker was added; the tutorial flags above never
        // set it.
        var isUpdated = false;
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.wagonsLevelStatuses, "wagonsLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.memoryLevelStatuses, "memoryLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.puzzleLevelStatuses, "puzzleLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.objectSearchLevelStatuses, "objectSearchLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.kitchenLevelStatuses, "kitchenLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.professionsLevelStatuses, "professionsLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.mazeLevelStatuses, "mazeLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.weatherLevelStatuses, "weatherLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.professionalHelpLevelStatuses, "professionalHelpLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.wordLevelStatuses, "wordLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.rightThingLevelStatuses, "rightThingLevelStatuses", ref isUpdated);
        ParseAndApplyLevelStatuses(ref dataDict, ref pd.crosswalkLevelStatuses, "crosswalkLevelStatuses", ref isUpdated);
        ParseAndApplyListInt(ref dataDict, ref pd.numWonStickers, "numWonStickers", ref isUpdated);

        // The merged result is saved before pushes are unlocked and sent.
        CoreData.Instance.Save();

        allowSendData = true;

        // Only the main menu scene is reloaded, so its display reflects the newly merged progress;
        // other scenes are left alone.
        if (isUpdated) {
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == CoreData.SceneNameForMiniGame(CoreData.eMiniGame.MAIN_MENU)) {
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
        }

        // Sends the merged data back so the server holds the union of both sides.
        SendStatistics();
    }

    /// <summary>
    /// Keeps, per index, the higher of the local and server status by the enum's underlying value.
    /// Server entries are names parsed with Enum.Parse. For example, local values (1,0,2) against
    /// server values (2,0,1) become (2,0,2), and isUpdated turns true. The loop runs over the local
    /// length, so extra server entries are ignored. A shorter or malformed server list throws, and
    /// the exception is caught and logged; indices before the failing one stay applied.
    /// </summary>
    private void ParseAndApplyLevelStatuses(ref Dictionary<string, object> dictData, ref CoreData.eLevelStatus[] listStatuses, string paramName, ref bool isUpdated) {
        try {
            if (dictData != null && dictData.ContainsKey(paramName)) {
                var temp = (List<object>)dictData[paramName];
                for (int i = 0; i < listStatuses.Length; i++) {
                    var t = (CoreData.eLevelStatus)System.Enum.Parse(typeof(CoreData.eLevelStatus), (string)temp[i]);
                    if (t > listStatuses[i]) {
                        listStatuses[i] = t;
                        isUpdated = true;
                    }
                }
            }

        } catch (System.Exception e) {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Adds every server value that isn't already in the local list, so the list becomes a union in
    /// local-then-server order. There is no try/catch, so a bad entry throws out of
    /// ParseRequestResponse before the save and the push.
    /// </summary>
    private void ParseAndApplyListInt(ref Dictionary<string, object> dictData, ref List<int> list, string paramName, ref bool isUpdated) {
        if (dictData.ContainsKey(paramName)) {
            var temp = (List<object>)dictData[paramName];
            foreach (var o in temp) {
                var t = System.Convert.ToInt32(o);
                if (!list.Contains(t)) {
                    list.Add(t);
                    isUpdated = true;
                }
            }
        }
    }

    /// <summary>
    /// Same union rule as ParseAndApplyListInt, with each entry parsed by enum name.
    /// </summary>
    private void ParseAndApplyListEPurchase(ref Dictionary<string, object> dictData, ref List<StoreManager.ePurchase> list, string paramName, ref bool isUpdated) {
        if (dictData.ContainsKey(paramName)) {
            var temp = (List<object>)dictData[paramName];
            foreach (var o in temp) {
                var t = (StoreManager.ePurchase)System.Enum.Parse(typeof(StoreManager.ePurchase), (string)o);
                if (!list.Contains(t)) {
                    list.Add(t);
                    isUpdated = true;
                }
            }
        }
    }

    /// <summary>
    /// isRequesting blocks a second pull until the coroutine finishes. The payload identifies the
    /// player only and carries no data.
    /// </summary>
    private void RequestPlayerData() {
        if (isRequesting) return;
        isRequesting = true;

        var playerDict = new Dictionary<string, object>{
            {"platformType", platform.ToString()},
            {"platformId", Id}
        };

        var fullData = new Dictionary<string, object> { { "player", playerDict } };

        string jsonString = MiniJSON.Json.Serialize(fullData);
        StartCoroutine(WebRequestPlayerData(jsonString));
    }

    private IEnumerator WebRequestPlayerData(string sData) {
        WWWForm form = new WWWForm();
        form.AddField("player", sData);
        var headers = form.headers;
        headers["Content-Type"] = "application/json"; 

        WWW www = new WWW(URL + PULL, Encoding.UTF8.GetBytes(sData), headers); 

        yield return www; 

        // A reply without a "{" is logged and not parsed, so allowSendData stays false and pushes
        // remain blocked.
        if (www.text.Contains("{")) { 
            ParseRequestResponse(www.text);
        } else {
            Debug.LogWarning("WebManager.WebRequestPlayerData() Error " + www.error);
            Debug.LogWarning("Response : " + www.text);
        }
        isRequesting = false;
    }
}
