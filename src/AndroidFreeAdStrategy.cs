/*
 * Chooses an ad for a scene change when the conditions allow one. It alternates between a NormeNo
 * banner and an Appodeal video by call count, or always uses the banner once all minigames are
 * bought. The banner path completes on the ad's first Skipped event, the video path when the
 * banner closes, and either completes at once if nothing could be shown.
 */
using System;
using DRARITEC.AppodealAds;
using UniRx;


public class AndroidFreeAdStrategy : IAdStrategy
{
    private readonly AppodealWrapper _appodealWrapper;
    /// <summary>
    /// Counts subscribed ad showings; an even count picks the banner and an odd count the video.
    /// </summary>
    private int _countCall;
    private readonly NguiAd _ad;

    public AndroidFreeAdStrategy(AppodealWrapper appodealWrapper, NguiAd ad)
    {
        _appodealWrapper = appodealWrapper;
        _ad = ad;
    }

    private IObservable<Unit> ShowAppodealVideo()
    {
        return Observable.Create<Unit>(observer =>
        {
            Action onBannerClosed = () => observer.OnCompleted();
            // The handler is attached before ShowVideo, so a close raised during that call still
            // completes the sequence; disposal detaches it.
            _appodealWrapper.BannerClosed += onBannerClosed;
            if (!_appodealWrapper.ShowVideo())
            {
                // The video could not be shown, so it completes immediately and the caller does
                // not wait.
                observer.OnCompleted();
            }

            return Disposable.Create(() => { _appodealWrapper.BannerClosed -= onBannerClosed; });
        });
    }

    public IObservable<Unit> Show(string prevSceneName, string nextSceneName, AdvertisementConditions advertisementConditions)
    {
        // A missing or destroyed conditions object converts to false through Unity's bool
        // operator, which means no ad.
        var needShow = advertisementConditions && advertisementConditions.NeedShow(prevSceneName, nextSceneName);
        if (needShow)
        {
            if (CoreData.Instance.BoughtAllMinigames || _countCall % 2 == 0)
            {
                // The counter increases, and the banner shows, only when the ad sequence is
                // subscribed, not when it is built.
                return Observable.Defer(ShowNormeNo).DoOnSubscribe(() => _countCall++);
            }
            return ShowAppodealVideo().DoOnSubscribe(() => _countCall++);
        }

        return Observable.Empty<Unit>();
    }

    private IObservable<Unit> ShowNormeNo()
    {
        if (NormeNo.NormeNoMain.Instance && !string.IsNullOrEmpty(NormeNo.NormeNoMain.Instance.ShowBannerIfPossible(_ad)))
        {
            return _ad.Skipped.First().AsUnitObservable();
        }

        return Observable.Empty<Unit>();
    }
}
