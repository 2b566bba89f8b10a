/*
 * Owns the main-menu windows, opens the one CoreData names as the start window, and switches
 * windows through a fade drawn on a render texture. OpenWindow starts FadeOutIn. That coroutine
 * disables the old window's buttons, fades out, opens the new window through WindowManager, fades
 * back in and only then re-enables the new window's buttons. IsAnimated stays true for the whole
 * run, and a level-select window checks it before acting on Back. Store initialization and
 * purchase events are subscribed in Awake and disposed in OnDestroy, and Escape on the mini-game
 * list quits the app.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Object = UnityEngine.Object;

public class MainMenu : MonoBehaviour
{
    /// <summary>
    /// Список всех окон на главном меню.
    /// </summary>
    public enum eWindow
    {
        MINI_GAME_SELECT,
        MAZE_LEVEL_SELECT,
        WEATHER_LEVEL_SELECT,
        MEMORY_LEVEL_SELECT,
        PUZZLE_LEVEL_SELECT,
        WAGONS_LEVEL_SELECT,
        OBJECT_SEARCH_LEVEL_SELECT,
        KITCHEN_LEVEL_SELECT,
        PROFESSIONS_LEVEL_SELECT,
        PROFESSIONAL_HELP_LEVEL_SELECT,
        WORDS_LEVEL_SELECT,
        RIGHT_THING_LEVEL_SELECT,
        CROSSWALK_LEVEL_SELECT,
    };

    [System.Serializable]
    public class GameSelectWindow
    {
        public eWindow type;
        public GameObject go;
    }

    private CompositeDisposable _purchaseDisposable = new CompositeDisposable();

    public bool IsAnimated { get; set; }
    /// <summary>
    /// Set by a level-select window before it returns; FadeOutIn applies it to the mini-game list's
    /// scroll view.
    /// </summary>
    public float ScrollAmount { get; set; }

    public List<GameSelectWindow> windows;
    public Camera TargetCamera;
    public UITexture UIRenderTexture;
    private GameSelectWindow _currentActiveWindow;
    public float fadeInOutMenuDuration = 0.3f;

    [SerializeField] private MiniGameButton[] _buttons;

    void Awake()
    {
        Input.multiTouchEnabled = false;

        foreach (GameSelectWindow gw in windows)
        {
            if (gw.go)
            {
                // Only the window matching mainMenuStartWindow is made active; it is then opened,
                // and a level-select start window is also scrolled to the active level.
                gw.go.SetActive(gw.type == CoreData.Instance.mainMenuStartWindow);
                if (gw.go.activeSelf)
                {
                    OpenWindow(gw.type);
                    if (CoreData.Instance.mainMenuStartWindow != eWindow.MINI_GAME_SELECT)
                    {
                        gw.go.GetComponent<LevelSelectWindow>().ScrollToLevel(CoreData.Instance.nActiveLevel);
                    }
                }
            }
        }

        // Reset after use so the next menu load starts at the mini-game list unless it is set
        // again.
        CoreData.Instance.mainMenuStartWindow = eWindow.MINI_GAME_SELECT;
        CoreData.Instance.activeMiniGame = CoreData.eMiniGame.MAIN_MENU;

        StoreManager.Instance.Initialize()
            .Subscribe(
                onNext: _ => { },
                onError: (Exception e) => { Debug.LogWarning(e.Message); })
            .AddTo(_purchaseDisposable);

        StoreManager.Instance.Purchased
            .Subscribe(
                onNext: OnPurchasedSuccess,
                onError: (Exception e) => { Debug.LogWarning(e.Message); })
            .AddTo(_purchaseDisposable);
    }

    private void OnPurchasedSuccess(StoreManager.ePurchase product)
    {
        // Every mini-game button is re-initialized on any purchase, whatever the product.
        foreach (var miniGameButton in _buttons)
        {
            miniGameButton.Init();
        }
    }

    private void OnDestroy()
    {
        _purchaseDisposable?.Dispose();
    }

    void Update()
    {
        // While the mini-game list is current, it is switched back on every frame if something hid
        // it.
        if (_currentActiveWindow.type == eWindow.MINI_GAME_SELECT)
        {
            if (!_currentActiveWindow.go.activeSelf)
                _currentActiveWindow.go.SetActive(true);

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (WindowManager.Instance.activeWindow == _currentActiveWindow.go)
                {
                    Application.Quit();
                }
            }
        }
    }

    public GameSelectWindow GetWindow(eWindow type)
    {
        return windows.FirstOrDefault(window => window.type == type);
    }

    public void OpenCreativeLocation()
    {
        CoreData.Instance.SetNumActiveLevel(0);
        SceneFadeTransition.LoadLevel("CreativeBackSelect");
        GVStatistics.Instance.OpenCreativeLocationBackSelectEvent();
    }

    public void OpenShop()
    {
        GameObject parentControlWindow = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL, false);

        // The shop loads only through the success callback; failure shows the wrong-number info
        // window.
        parentControlWindow.GetComponent<ParentControlWindow>().SetCallbacks(OnParentControlSuccess, OnParentControlFaild);
    }

    void OnParentControlSuccess()
    {
        SceneFadeTransition.LoadLevel("Shop");
    }

    void OnParentControlFaild()
    {
        var infoWindow = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
        infoWindow.GetComponent<InfoWindow>().Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);
    }

    public void OpenOptions()
    {
        WindowManager.OpenWindow(WindowManager.eWindow.OPTIONS, false);
        GVStatistics.Instance.OpenSettingsEvent();
    }

    /// <summary>
    /// Перейти к показу окна.
    /// </summary>
    public void OpenWindow(eWindow window)
    {
        StartCoroutine(FadeOutIn(fadeInOutMenuDuration, window));
    }

    IEnumerator FadeOutIn(float duration, eWindow wndType)
    {
        // Two thirds of the screen in landscape shape: 1920×1080 gives 1280×720, and the width is
        // always the larger side.
        RenderTexture texture = new RenderTexture(Mathf.CeilToInt(Mathf.Max(Screen.width, Screen.height) / 1.5f), Mathf.CeilToInt(Mathf.Min(Screen.width, Screen.height) / 1.5f), 0);

        TargetCamera.targetTexture = texture;
        UIRenderTexture.mainTexture = texture;

        IsAnimated = true;

        if (WindowManager.Instance.activeWindow != null)
        {
            var buttons = WindowManager.Instance.activeWindow.GetComponentsInChildren<UIButton>();
            foreach (UIButton button in buttons)
            {
                // Disabled color matches the default so buttons keep their tint while locked
                // during the fade.
                button.disabledColor = button.defaultColor;
                button.isEnabled = false;
            }

            UIRenderTexture.alpha = 1f;

            float time = 0f;
            while (time < duration)
            {
                yield return new WaitForEndOfFrame();
                // Unscaled time keeps the fade running when timeScale is 0, and Lerp clamps t, so
                // an overshooting last frame still ends at exactly 0.
                time += Time.unscaledDeltaTime;
                UIRenderTexture.alpha = Mathf.Lerp(1f, 0f, time / duration);
            }
        }
        else
            UIRenderTexture.alpha = 0;

        // The window is switched only after the fade-out, while the texture is fully transparent.
        WindowManager.Instance.Open(GetWindow(wndType).go);
        _currentActiveWindow = GetWindow(wndType);

        if (wndType != eWindow.MINI_GAME_SELECT)
        {
            // Только что загрузили новый мини-серил или рабочую область, поэтому скрываем окна выбора мини-сериала
            var minigame = windows.FirstOrDefault(x => x.type == eWindow.MINI_GAME_SELECT);
            if (minigame != null)
                minigame.go.SetActive(false);
        }

        // Реактивировали окно выбора мини-серила, поэтому устанавливаем скролл на нужное место
        if (wndType == eWindow.MINI_GAME_SELECT)
        {
            // Takes the first scroll view, inactive ones included; indexing throws if the window
            // has none.
            var scroll = WindowManager.Instance.activeWindow.GetComponentsInChildren<UIScrollView>(true)[0];
            scroll.SetDragAmount(ScrollAmount, 0, false);
        }

        {
            var buttons = WindowManager.Instance.activeWindow.GetComponentsInChildren<UIButton>();
            foreach (UIButton button in buttons)
            {
                button.disabledColor = button.defaultColor;
                button.isEnabled = false;
            }

            float time = 0f;
            while (time < duration)
            {
                yield return new WaitForEndOfFrame();
                time += Time.unscaledDeltaTime;
                UIRenderTexture.alpha = Mathf.Lerp(0f, 1f, time / duration);
            }

            // Re-enabled only after the fade-in finishes, so clicks during the animation are
            // ignored.
            foreach (UIButton button in buttons)
            {
                button.isEnabled = true;
            }
        }
        // The camera is detached before the texture is released and destroyed.
        TargetCamera.targetTexture = null;
        UIRenderTexture.mainTexture = null;
        texture.Release();
        Destroy(texture);

        IsAnimated = false;
    }
}
