/*
 * Puts an ad-driven transition between two scenes. Awake builds an AndroidFreeAdStrategy from the
 * scene's AppodealWrapper and the NguiAd field. Show returns the strategy's stream for the two
 * scene names, which calls the loading indicator's Show with false on subscribe and with true when
 * the strategy completes.
 */
using System;
using DRARITEC.AppodealAds;
using UnityEngine;
using UniRx;

public class TransitionScreen : MonoBehaviour
{
    [SerializeField] private LoadingIndicator _loadingIndicator;
    [SerializeField] private NguiAd           _ad;
    [SerializeField] private AdvertisementConditions _advertisementConditions;
    
    private IAdStrategy   _strategy;
    
    private void Awake()
    {
        // FindObjectOfType searches the loaded scene, so an AppodealWrapper must already exist
        // when Awake runs.
        var appodeal = FindObjectOfType<AppodealWrapper>();
        _strategy = new AndroidFreeAdStrategy(appodeal, _ad);
    }

    public IObservable<Unit> Show(string prevSceneName, string nextSceneName)
    {
        return _strategy
            .Show(prevSceneName, nextSceneName, _advertisementConditions)
            .DoOnSubscribe(()=> _loadingIndicator.Show(false))
            .DoOnCompleted(()=> _loadingIndicator.Show(true));
    }
}
