/*
 * Runs scene changes behind a coloured fade. LoadLevel chains these steps in order: a fade-in to
 * an opaque colour; an async load of a transition scene, with asset unloading and garbage
 * collection; an optional transition screen; the async load of the target scene and any
 * LoaderBlocker wait; and an optional fade-out. The single persistent instance holds the panel,
 * the IsFading flag that rejects overlapping loads, and a subject that fires whenever fading ends.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SceneFadeTransition : MonoBehaviour
{
    private const string TransitionSceneName = "TransitionScene";
    private const string DefaultSceneName = "MainMenu";

    /// <summary>
    /// Set by the first Awake; later copies remove their component.
    /// </summary>
    private static SceneFadeTransition _instance;

    [SerializeField] private UITexture _panel;
    [SerializeField] private UIPanel _canvasGroup;
    [SerializeField] private float _fadeInTime = 0.3f;
    [SerializeField] private float _fadeOutTime = 0.3f;
    [SerializeField] private List<ColorMinigameData> colors;
    [SerializeField] private TransitionScreen _transitionScreen;
    
    private bool _isFading;
    /// <summary>
    /// Emits every time IsFading is set to false, even if it was already false, and completes in
    /// OnDestroy.
    /// </summary>
    private ISubject<Unit> _fadeOutFinished = new Subject<Unit>();

    public bool IsFading
    {
        get { return _isFading; }
        private set
        {
            _isFading = value;
            if (!_isFading)
            {
                _fadeOutFinished.OnNext(Unit.Default);
            }  
        }
    }

    private static SceneFadeTransition Instance
    {
        get { return _instance; }
    }

    public static bool Fading
    {
        get { return Instance.IsFading; }
    }
    
    /// <summary>
    /// With no instance, this loads the scene directly with no fade or tracking. A call made while
    /// fading is ignored.
    /// </summary>
    public static void LoadLevel(string nextScene, bool fadeOutOnFinish = true)
    {
        if (Instance == null)
        {
            SceneManager.LoadScene(nextScene);
            return;
        }
        var instance = Instance;
        
        if (instance.IsFading)
        {
            return;
        }
        SceneLoaderCounter.Instance.TrackLevelLoad(nextScene);

        instance.IsFading = true;

        var currentScene = SceneManager.GetActiveScene().name;
        var colorForScene = instance.GetColorForScene(currentScene, nextScene);
        var colorTransparent = new Color(colorForScene.r, colorForScene.g, colorForScene.b, 0);
        // Unless the panel already shows the opaque target colour, reset it to that hue at alpha 0
        // so the fade-in starts clear.
        if (instance._panel.color != colorForScene)
        {
            instance.DrawFade(colorTransparent);
        }

        // Each Concat step subscribes only after the previous one completes. The final check
        // clears IsFading when no fade-out ran, since FadeOut clears it itself. Errors are logged,
        // and AddTo ties the chain to the instance's lifetime.
        instance.Prepare(currentScene, nextScene)
            .Concat(instance.ShowTransitionScene(currentScene, nextScene))
            .Concat(instance.EndTransition(currentScene, nextScene, fadeOutOnFinish))
            .DoOnCompleted(() => { if (instance.IsFading) instance.IsFading = false; })
            .Subscribe( _ => {}, Debug.LogException)
            .AddTo(instance.gameObject);
    }

    private void Awake()
    {
        // Keeps the first instance; a duplicate removes only its component, not its GameObject.
        if (_instance && _instance != this)
        {
            Destroy(this);
            return;
        }
        DontDestroyOnLoad(gameObject);
        _instance = this;
    }

    /// <summary>
    /// Tints the texture and copies the colour's alpha to the panel, so alpha 0 makes the overlay
    /// invisible.
    /// </summary>
    private void DrawFade(Color color)
    {
        _panel.color = color;
        _canvasGroup.alpha = color.a;
    }

    /// <summary>
    /// The public fades use the active scene as both names, so their colour follows that scene.
    /// </summary>
    public static IObservable<Unit> FadeIn()
    {
        return Instance.FadeIn(SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().name);
    }

    public static IObservable<Unit> FadeOut()
    {
        return Instance.FadeOut(SceneManager.GetActiveScene().name, SceneManager.GetActiveScene().name, false);
    }

    /// <summary>
    /// Waits one frame and then tweens from transparent to the scene colour. If the panel already
    /// shows that exact colour, it only waits _fadeInTime. Subscribing activates the object and
    /// sets IsFading, and completion snaps to the final colour.
    /// </summary>
    private IObservable<Unit> FadeIn(string currentScene, string nextScene)
    {
        var endColor = GetColorForScene(currentScene, nextScene);
        var colorTransparent = new Color(endColor.r, endColor.g, endColor.b, 0);

        var fadeInFrame =
            Observable.Empty(Unit.Default)
                .DelayFrame(1);
        
        if (_panel.color == endColor)
        {
            fadeInFrame = Observable.Empty(Unit.Default).Delay(TimeSpan.FromSeconds(_fadeInTime));
        }
        else
        {
            fadeInFrame = fadeInFrame.Concat(ColorTween(colorTransparent, endColor, _fadeInTime).Do(DrawFade).Select(_ => Unit.Default));
        }
        
        return fadeInFrame
            .DoOnSubscribe(() =>
            {
                gameObject.SetActive(true);
                Instance.IsFading = true;
            })
            .DoOnCompleted(() =>
            {
                DrawFade(endColor);
            });
    }

    /// <summary>
    /// Mirrors FadeIn from the opaque colour to transparent. Subscribing snaps to the opaque colour
    /// and can fade the music. Completion hides the object and clears IsFading, which fires
    /// FadeOutFinished.
    /// </summary>
    private IObservable<Unit> FadeOut(string currentScene, string nextScene, bool withMusic = true)
    {
        var startColor = GetColorForScene(currentScene, nextScene);
        var endColor = new Color(startColor.r, startColor.g, startColor.b, 0);

        var fadeOutFrame =
            Observable.Empty(Unit.Default)
                .DelayFrame(1);
        
        if (_panel.color == endColor)
        {
            fadeOutFrame = Observable.Empty(Unit.Default).Delay(TimeSpan.FromSeconds(_fadeInTime));
        }
        else
        {
            fadeOutFrame = fadeOutFrame.Concat(ColorTween(startColor, endColor, _fadeOutTime).Do(DrawFade).Select(_ => Unit.Default));
        }

        return fadeOutFrame
            .DoOnSubscribe(() =>
            {
                DrawFade(startColor);
                if (withMusic)
                {
                    AudioManager.StartMusicFadeOut(_fadeOutTime);
                }
            })
            .DoOnCompleted(() =>
            {
                gameObject.SetActive(false);
                DrawFade(endColor);
                Instance.IsFading = false;
            });
    }

    public static IObservable<Unit> FadeOutFinished
    {
        get { return Instance._fadeOutFinished; }
    }

    /// <summary>
    /// Completing the subject ends the FadeOutFinished subscriptions when the instance is
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (_fadeOutFinished != null)
        {
            _fadeOutFinished.OnCompleted();
        }
    }
    
    /// <summary>
    /// Holds the tweened value in a field that the DOTween getter and setter lambdas share; the
    /// implicit conversions let it pass as Color or Color32.
    /// </summary>
    private struct ColorWrapper
    {
        public Color value;
        public ColorWrapper(Color value) { this.value = value; }
        public static implicit operator Color(ColorWrapper v) { return v.value; }
        public static implicit operator Color32(ColorWrapper v) { return v.value; }
        public static implicit operator ColorWrapper(Color v) { return new ColorWrapper(v); }
        public static implicit operator ColorWrapper(Color32 v) { return (Color)v; }
    }

    /// <summary>
    /// Emits the interpolated colour on each tween update and completes with the tween. Equal
    /// colours emit the target once after the duration. Disposal kills the tween with completion,
    /// so an abandoned chain stops tweening.
    /// </summary>
    private static IObservable<Color> ColorTween(Color from, Color to, float duration)
    {
        if (from == to) return Observable.Return(to).Delay(TimeSpan.FromSeconds(duration));
        return Observable.Create<Color>(observer =>
        {
            var colorWrapper = new ColorWrapper(from);
            var tween = DG.Tweening.DOTween.To(() => colorWrapper.value, x => colorWrapper.value = x, to, duration);
            tween.OnUpdate(() => observer.OnNext(colorWrapper.value)).OnComplete(observer.OnCompleted);
            return Disposable.Create(() => tween.Kill(true));
        });
    }

    /// <summary>
    /// Without fade-out the overlay stays on screen, and LoadLevel clears IsFading.
    /// </summary>
    private IObservable<Unit> EndTransition(string currentScene, string nextScene, bool fadeOutOnFinish)
    {
        var observable = LoadScene(nextScene);
        if (fadeOutOnFinish)
        {
            observable = observable.Concat(FadeOut(currentScene, nextScene));
        }
        return observable;
    }

    /// <summary>
    /// The load starts at subscription, not when the chain is built, and an empty name falls back
    /// to the main menu. Once loading ends, it waits for any LoaderBlocker in the new scene.
    /// </summary>
    private IObservable<Unit> LoadScene(string scene)
    {
        
        return Observable.Create<Unit>(observer =>
        {
            var sceneName = string.IsNullOrEmpty(scene) ? DefaultSceneName : scene;
            return SceneManager.LoadSceneAsync(sceneName).AsObservable()
                .Select(_ => Unit.Default)
                .Concat(CheckLoaderBlocker())
                .Subscribe(observer.OnNext, observer.OnError, observer.OnCompleted);
        });
    }

    /// <summary>
    /// Searches only when subscribed, which is after the scene loaded. It relays the blocker's
    /// stream, or completes at once when there is none.
    /// </summary>
    private IObservable<Unit> CheckLoaderBlocker()
    {
        return Observable.Create<Unit>(observer =>
        {
            var blocker = FindObjectOfType<LoaderBlocker>();
            if (blocker != null)
            {
                return blocker.Blocker.Subscribe(observer.OnNext,
                    observer.OnError,
                    observer.OnCompleted);
            }

            observer.OnCompleted();
            return Disposable.Empty;
        });
    }

    private IObservable<Unit> Prepare(string currentScene, string nextScene)
    {
        return FadeIn(currentScene, nextScene)
            .DoOnSubscribe(() => AudioManager.StartMusicFadeIn(_fadeInTime));
    }

    /// <summary>
    /// Loads the transition scene and unloads unused assets in parallel, and collects garbage when
    /// both end or fail. Only then does it show the transition screen.
    /// </summary>
    private IObservable<Unit> ShowTransitionScene(string currentScene, string nextScene)
    {
        return LoadScene(TransitionSceneName)
            .Merge(Resources.UnloadUnusedAssets().AsAsyncOperationObservable().Select(_ => Unit.Default))
            .Finally(GC.Collect)
            .Concat(TransitionScene(currentScene, nextScene));
    }
    
    private IObservable<Unit> TransitionScene(string currentScene, string nextScene)
    {
        // Without a transition screen, it just pauses 0.25 s.
        if (_transitionScreen)
        {
            return _transitionScreen.Show(currentScene, nextScene);
        }

        return Observable.Empty(Unit.Default)
            .Delay(TimeSpan.FromSeconds(0.25f));
    }

    [Serializable]
    public class ColorMinigameData
    {
        public Color color;
        public CoreData.eMiniGame minigame;
    }
    
    /// <summary>
    /// Uses the previous scene when leaving a minigame, otherwise the next scene, and returns the
    /// colour configured for the minigame whose scene name matches. With no match or no entry it
    /// falls back to colors[0], so colors must not be empty. For example, Puzzle to MainMenu looks
    /// up the minigame for Puzzle.
    /// </summary>
    private Color GetColorForScene(string prevScene, string nextScene)
    {
        var counter = SceneLoaderCounter.Instance;
        var mapingScene = nextScene;

        if (counter && counter.IsMiniGameScene(prevScene))
        {
            mapingScene = prevScene;
        }

        foreach (var value in Enum.GetValues(typeof(CoreData.eMiniGame)))
        {
            var itemMiniGame = (CoreData.eMiniGame)value;
            if (itemMiniGame == CoreData.eMiniGame.NONE) continue;

            if (CoreData.SceneNameForMiniGame(itemMiniGame) == mapingScene)
            {
                foreach (var item in Instance.colors)
                {
                    if (item.minigame == itemMiniGame)
                    {
                        return item.color;
                    }
                }
                break;
            }
        }
        return Instance.colors[0].color;
    }
}
