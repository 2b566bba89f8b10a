using System;
using NormeNo;
using UniRx;
using UniRx.Triggers;
using UnityEngine;

public class NguiAd : MonoBehaviour, NormeNo.IBannerView, NormeNo.IParentalControl
{
    [SerializeField] private GameObject _skipButton;
    [SerializeField] private UITexture _bannerImage;
    [SerializeField] private GameObject _adImage;

    private readonly ISubject<bool> _skipped = new Subject<bool>();
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    public IObservable<bool> Skipped
    {
        get { return _skipped; }
    }

    private void Awake()
    {
    }

    private void SubscribeToBanner()
    {
        _skipButton.gameObject.GetOrAddComponent<ObservablePointerClickTrigger>()
            .OnPointerClickAsObservable()
            .FirstOrDefault()
            .DelayFrameSubscription(5, FrameCountType.Update)
            .Subscribe(_ => { Skip(); })
            .AddTo(_subscriptions);

        gameObject.UpdateAsObservable()
            .Where(x => Input.GetKeyDown(KeyCode.Escape))
            .FirstOrDefault()
            .DelaySubscription(TimeSpan.FromSeconds(1))
            .Subscribe(_ => { Skip(); })
            .AddTo(_subscriptions);
    }

    private void OnDisable()
    {
        _subscriptions.Clear();
    }

    private void Start()
    {
        if (NormeNoMain.Instance != null)
        {
            string testBannerID = "4";
            #if UNITY_ANDROID && !UNITY_EDITOR
            testBannerID = "4";
            #endif

            NormeNoMain.Instance.Init(testBannerID, gameObject);
            NormeNoMain.Instance.InternetNotReachable += OnInternetNotReachable;
        }

        Show(false);
    }

    private void OnDestroy()
    {
        if (NormeNoMain.Instance != null)
        {
            NormeNoMain.Instance.InternetNotReachable -= OnInternetNotReachable;
        }
    }

    private void OnInternetNotReachable()
    {
        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
        InfoWindow cont = go.GetComponent<InfoWindow>();
        cont.Init(InfoWindow.eType.ERROR);
    }

    private void Show(bool state)
    {
        if (state)
        {
            SubscribeToBanner();
        }
        
        _adImage.gameObject.SetActive(state);
    }

    private void OnParentControlFailed()
    {
        Debug.Log("Can't open ad because of parental window fail");

        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.INFO);
        InfoWindow cont = go.GetComponent<InfoWindow>();
        cont.Init(InfoWindow.eType.PARENT_CONTROL_WRONG_NUMBER);

        Observable
            .FromEvent<Zenrivia.Window>(h => { WindowManager.Instance.Closed += h; },
                h => { WindowManager.Instance.Closed -= h; })
            .Where(closedWindow => closedWindow == cont)
            .FirstOrDefault()
            .Subscribe(_ => { }, Skip);
    }

    public void Skip()
    {
        if (CloseClicked != null)
        {
            CloseClicked();
        }
    }

    private void OnParentControlSuccess()
    {
        if (AgeConfirmed != null)
        {
            AgeConfirmed();
        }
    }

    public void Show(Texture2D texture)
    {
        _bannerImage.mainTexture = texture;
        _bannerImage.aspectRatio = texture.width / (float) texture.height;
        _bannerImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

        Show(true);
    }

    public void Hide()
    {
        Show(false);

        _skipped.OnNext(true);
    }

    public void OnBannerClick()
    {
        if (BannerClicked != null)
        {
            BannerClicked();
        }
    }

    public void ShowParentalControl()
    {
        GameObject go = WindowManager.OpenWindow(WindowManager.eWindow.PARENT_CONTROL);
        ParentControlWindow cont = go.GetComponent<ParentControlWindow>();
        cont.SetCallbacks(OnParentControlSuccess, OnParentControlFailed);
    }

    public event Action BannerClicked;
    public event Action CloseClicked;
    public event Action AgeConfirmed;
}
