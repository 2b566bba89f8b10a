/*
 * Shows one of three character HeroManagers at a time and fans emotion changes out to all three,
 * optionally after a delay. Delayed changes run on a UniRx timer held in a subscription set that
 * is disposed with this object.
 */
using System;
using UniRx;
using UnityEngine;

public class KitchenHeroManager : MonoBehaviour
{
    public HeroManager masha;
    public HeroManager sasha;
    public HeroManager cat;
    
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    public KitchenLevelManager.eHero Current { get; private set; }

    public void ShowHero(KitchenLevelManager.eHero activeHero)
    {
        switch (activeHero)
        {
            case KitchenLevelManager.eHero.CAT:
                masha.gameObject.SetActive(false);
                sasha.gameObject.SetActive(false);
                cat.gameObject.SetActive(true);
                break;
            case KitchenLevelManager.eHero.MASHA:
                masha.gameObject.SetActive(true);
                sasha.gameObject.SetActive(false);
                cat.gameObject.SetActive(false);
                break;
            case KitchenLevelManager.eHero.SASHA:
                masha.gameObject.SetActive(false);
                sasha.gameObject.SetActive(true);
                cat.gameObject.SetActive(false);
                break;
        }

        Current = activeHero;
        // Each newly shown hero starts at NORMAL; the call is not forced, so it relies on each
        // HeroManager's emotionActive flag.
        SetEmotion(HeroManager.eEmotion.NORMAL);
    }
    
    public void SetEmotion(HeroManager.eEmotion eEmotion, bool force = false, float delay = 0)
    {
        if (delay > 0)
        {
            // Clearing cancels any earlier pending timer, so only the latest delayed change fires;
            // the call made on completion passes no force flag and no delay.
            _subscriptions.Clear();
            Observable.Timer(TimeSpan.FromSeconds(delay))
                .DoOnCompleted(() => SetEmotion(eEmotion))
                .Subscribe(_ => {})
                .AddTo(_subscriptions);
        } else {
            cat.SetEmotion(eEmotion, force);
            masha.SetEmotion(eEmotion, force);
            sasha.SetEmotion(eEmotion, force);
        }
        
    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }
}
