using System;
using UniRx;

/// <summary>
/// Decides what ad to show during a scene change; completes when the transition may go on.
/// </summary>
public interface IAdStrategy
{
    IObservable<Unit> Show(string prevSceneName, string nextSceneName, AdvertisementConditions advertisementConditions);
}
