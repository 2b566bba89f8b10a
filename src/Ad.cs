/*
 * Shows a banner texture and reports user actions through events and an observable. Banner clicks
 * raise BannerClicked, while skip-button clicks, Escape presses and the closing of the
 * parental-control error window all go through Skip, which raises CloseClicked. Show(Texture2D)
 * sets the texture and activates the ad image, and Hide deactivates it and pushes true to Skipped.
 * ShowParentalControl opens a parent-control window: success raises AgeConfirmed, and failure
 * opens an info window. Subscriptions are bound to the game object's lifetime through AddTo.
 */
using System;
using UniRx;
using UniRx.Triggers;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Ad : MonoBehaviour, NormeNo.IBannerView, NormeNo.IParentalControl
{
    public event Action BannerClicked;
    public event Action CloseClicked;
    public event Action AgeConfirmed;

    public IObservable<bool> Skipped { get { return _skipped; } }

    [SerializeField] private UIBehaviour _skipButton;
    [SerializeField] private RawImage _bannerImage;
    [SerializeField] private GameObject _adImage;

    /// <summary>
    /// Backs Skipped; only Hide emits into it, never Skip.
    /// </summary>
    private readonly ISubject<bool> _skipped = new Subject<bool>();

    private void Awake()
    {
        SubscribeClickOnBanner();

        SkipButtonClicked()
            .Subscribe((_) => Skip())
            .AddTo(gameObject);

        // Escape is polled every frame, and each press calls Skip, the same as the skip button.
        this.UpdateAsObservable()
            .Where((x) => Input.GetKeyDown(KeyCode.Escape))
            .Subscribe((_) => Skip())
            .AddTo(gameObject);
    }

    void Start()
    {
        // Starts hidden; the ad image appears once Show(Texture2D) is called.
        Show(false);
    }

    private void OnInternetNotReachable()
    {
        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
        InfoWindow infoWindow = go.GetComponent<InfoWindow>();
        infoWindow.Init(InfoWindow.eType.ERROR);
    }

    private IObservable<bool> SkipButtonClicked()
    {
        return _skipButton
            .OnPointerClickAsObservable()
            .Select((_) => true);
    }

    private void Show(bool state)
    {
        _adImage.gameObject.SetActive(state);
    }

    private void SubscribeClickOnBanner()
    {
        _bannerImage.OnPointerClickAsObservable()
            .Subscribe((_) => {
                if (BannerClicked != null)
                    BannerClicked();
            })
            .AddTo(gameObject);
    }

    private void OnParentControlFailed()
    {
        UnityEngine.Debug.Log("Can't open ad because of parental window fail");

        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO, false);
        InfoWindow window = go.GetComponent<InfoWindow>();
        window.Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);

        // Waits for the info window just opened to close. FirstOrDefault completes on the first
        // match, and the completion handler, not OnNext, calls Skip.
        Observable
            .FromEvent<Zenrivia.Window>(
                h => WindowManager.Instance.Closed += h,
                h => WindowManager.Instance.Closed -= h
            )
            .Where((closedWindow) => closedWindow == window)
            .FirstOrDefault()
            .Subscribe(
                (_) => { },
                () => Skip()
            );
    }

    public void Skip()
    {
        if(CloseClicked != null)
            CloseClicked();
    }

    private void OnParentControlSuccess()
    {
        if (AgeConfirmed != null)
            AgeConfirmed();
    }

    #region IBannerView API

    public void Show(Texture2D texture)
    {
        _bannerImage.texture = texture;
        Show(true);
    }

    public void Hide()
    {
        Show(false);
        _skipped.OnNext(true);
    }

    public void ShowParentalControl()
    {
        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL, false);
        ParentControlWindow window = go.GetComponent<ParentControlWindow>();
        // On failure, Skip runs only after the resulting error window is closed.
        window.SetCallbacks(OnParentControlSuccess, OnParentControlFailed);
    }
    #endregion IBannerView API
}
