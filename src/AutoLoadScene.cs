/*
 * When initialised, waits one frame and then loads the configured scene through
 * SceneFadeTransition with fade-out on finish.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UniRx;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class AutoLoadScene : InitableBehaviour
{
    public string TargetScene;
	void Awake () 
	{
	
	}

    public override IObservable<Unit> Init()
    {
        return Observable.NextFrame().DoOnCompleted(
                () => { SceneFadeTransition.LoadLevel(TargetScene, true); });
    }
}
