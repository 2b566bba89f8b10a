/*
 * Shows only the NormeNo banner when the conditions allow. It completes on the ad's first Skipped
 * event, or immediately if no banner was shown.
 */
using System;
using UniRx;

public class AndroidPaidAdStrategy : IAdStrategy
{
    private readonly NguiAd _ad;

    public AndroidPaidAdStrategy(NguiAd ad)
    {
        _ad = ad;
    }

    public IObservable<Unit> Show(string prevSceneName, string nextSceneName, AdvertisementConditions advertisementConditions)
    {
        var needShow = advertisementConditions && advertisementConditions.NeedShow(prevSceneName, nextSceneName);
        if (needShow)
        {
            // A non-empty result from ShowBannerIfPossible is taken to mean a banner appeared.
            if (NormeNo.NormeNoMain.Instance && !string.IsNullOrEmpty(NormeNo.NormeNoMain.Instance.ShowBannerIfPossible(_ad)))
            {
                return _ad.Skipped.First().AsUnitObservable();
            }
        }

        return Observable.Empty<Unit>();
    }
}
