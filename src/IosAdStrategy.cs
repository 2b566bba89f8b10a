/*
 * Decides whether to show a banner between two scenes and returns a stream that ends on the ad's
 * first Skipped signal, or ends at once when nothing is shown.
 */
using System;
using UnityEngine;
using UniRx;

public class IosAdStrategy: IAdStrategy
{
    private readonly NguiAd _ad;

    public IosAdStrategy(NguiAd ad)
    {
        _ad = ad;
    }

    public IObservable<Unit> Show(string prevSceneName, string nextSceneName, AdvertisementConditions advertisementConditions)
    {
        var needShow = advertisementConditions && advertisementConditions.NeedShow(prevSceneName, nextSceneName);

        // A null or empty result from ShowBannerIfPossible counts as not shown.
        if (needShow && NormeNo.NormeNoMain.Instance
                     && !string.IsNullOrEmpty(NormeNo.NormeNoMain.Instance.ShowBannerIfPossible(_ad)))
        {
            return _ad.Skipped.First().AsUnitObservable();
        }

        return Observable.Empty<Unit>();
    }
}
