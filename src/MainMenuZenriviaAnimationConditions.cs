/*
 * Decides when MainMenuIdleCheck.Play runs: after a delay on first launch, on return from the
 * shop, on every even count of mini-game exits, and after a stretch with no mouse press. Each
 * delay is an empty observable whose completion is shifted by the delay, and that completion calls
 * Play. The one-shot subscriptions are disposed in OnDestroy, while the inactivity pair is rebuilt
 * on enable and cleared on disable.
 */
using System;
using DG.Tweening;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

[RequireComponent(typeof(MainMenuIdleCheck))]
public class MainMenuZenriviaAnimationConditions : MonoBehaviour
{
    private const string FirstLaunchKey = "FirstLaunch";

    private IDisposable _firstLaunchSubscription;
    private IDisposable _shopSubscription;
    private IDisposable _secondExitSubscription;
    private readonly CompositeDisposable _inActivitySubscription = new CompositeDisposable();

    private MainMenuIdleCheck _mainMenuIdleCheck;

    private SceneLoaderCounter SceneLoaderCounter => SceneLoaderCounter.Instance;

    [SerializeField] private float _inActivityTime = 45;
    [SerializeField] private float _everySecondExitFromMiniGames = 5;
    [SerializeField] private float _afterFirstLaunch = 5;
    [SerializeField] private float _afterShop = 5;

    private void Start()
    {
        _mainMenuIdleCheck = GetComponent<MainMenuIdleCheck>();
        InActivityTimer();
        EverySecondExitFromMiniGame();
        FirstLaunch();
        AfterShopTimer();
    }

    private void AfterShopTimer()
    {
        if (SceneLoaderCounter.PreviousSceneIsShop)
        {
            _shopSubscription = Observable.Empty(Unit.Default)
                .Delay(TimeSpan.FromSeconds(_afterShop))
                .Subscribe(__ => { },
                           () =>
                           {
                               _mainMenuIdleCheck.Play();
                           });
        }
    }
    

    private void OnEnable()
    {
        ResetInActivityTimer();
    }

    private void OnDisable()
    {
        DropInActivity();
    }

    private void InActivityTimer()
    {
    }

    private void FirstLaunch()
    {
        if (!PlayerPrefs.HasKey(FirstLaunchKey))
        {
            _firstLaunchSubscription = Observable.Empty(Unit.Default)
                .Delay(TimeSpan.FromSeconds(_afterFirstLaunch))
                .Subscribe(__ => { },
                           () =>
                           {
                               Debug.Log("First launch");
                               _mainMenuIdleCheck.Play();
                           });
            
            // The key is written at once, so the delayed play happens only on the first run even
            // if the menu closes before it fires; only the key's presence is checked.
            PlayerPrefs.SetString(FirstLaunchKey, DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
            PlayerPrefs.Save();
        }
    }

    private void EverySecondExitFromMiniGame()
    {
        int exits = SceneLoaderCounter.MiniGameExits;

        // Counts of 2, 4 and 6 qualify; 0, 1 and 3 do not.
        if (exits >= 2 && exits % 2 == 0)
        {
            _secondExitSubscription = Observable.Empty(Unit.Default)
                .Delay(TimeSpan.FromSeconds(_everySecondExitFromMiniGames))
                .Subscribe(__ => { },
                           () =>
                           {
                               _mainMenuIdleCheck.Play();
                           });
        }
    }

    /// <summary>
    /// Deleting the key makes the next menu start count as a first launch; Unity also calls Reset
    /// when the component is reset in the editor.
    /// </summary>
    public void Reset()
    {
        PlayerPrefs.DeleteKey(FirstLaunchKey);
    }

    private void OnDestroy()
    {
        _firstLaunchSubscription?.Dispose();
        _shopSubscription?.Dispose();
        _secondExitSubscription?.Dispose();
        _inActivitySubscription.Dispose();
    }

    private void ResetInActivityTimer()
    {
        // Clear disposes the previous timer and click listener but keeps the composite usable, so
        // only one pair is ever live.
        DropInActivity();

        Observable.Empty(Unit.Default)
            .Delay(TimeSpan.FromSeconds(_inActivityTime))
            .Subscribe(_ => { }, () =>
            {
                // After playing, the timer re-arms itself, so the punch repeats every
                // _inActivityTime seconds while the menu stays idle.
                _mainMenuIdleCheck.Play();
                ResetInActivityTimer();
            })
            .AddTo(_inActivitySubscription);

        gameObject.UpdateAsObservable()
            .Where(x => (Input.GetMouseButtonDown(0)) && gameObject.activeInHierarchy)
            .Subscribe(_ => { ResetInActivityTimer(); })
            .AddTo(_inActivitySubscription);
    }

    private void DropInActivity()
    {
        _inActivitySubscription.Clear();
    }
}
