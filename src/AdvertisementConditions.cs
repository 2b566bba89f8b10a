/*
 * Decides, for a scene transition, whether an ad should be shown, based on SceneLoaderCounter
 * state, and keeps one instance alive across scene loads.
 */
using UniRx;

using UnityEngine;

public class AdvertisementConditions : MonoBehaviour {

    private static AdvertisementConditions Instance { get; set; }

    private SceneLoaderCounter SceneLoaderCounter { get { return global::SceneLoaderCounter.Instance; } }

    public void Awake()
    {
        // A duplicate destroys only this component, not its game object.
        if (Instance != null && Instance != this) {
            Destroy(this);
        } else {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    public bool NeedShow(string prevSceneName, string nextSceneName)
    {
        // The shop always gets an ad; the main menu gets one on every third minigame exit (3, 6,
        // 9…), unless arriving from the shop.
        if (SceneLoaderCounter.IsShopScene(nextSceneName)) {
            UnityEngine.Debug.Log("Show ad because of shop");
            return true;
        } else if (
            SceneLoaderCounter.IsMainMenu(nextSceneName) &&
            SceneLoaderCounter.MiniGameExits >= 3 &&
            SceneLoaderCounter.MiniGameExits % 3 == 0 &&
            !SceneLoaderCounter.IsShopScene(prevSceneName)
        ) {
            UnityEngine.Debug.Log("Show ad because of minigame");
            return true;
        }
        return false;
    }
}
