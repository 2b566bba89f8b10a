/*
 * Exposes a subject that emits nothing until BlockComplete completes it. The static Complete
 * forwards to the instance whose Awake ran last and does nothing if there is none.
 */
using System;
using UniRx;
using UnityEngine;

public class LoaderBlocker : MonoBehaviour
{
    private static LoaderBlocker _instance;

    // ReSharper disable InconsistentNaming
    private ISubject<Unit> _blocker = new Subject<Unit>();
    // ReSharper restore InconsistentNaming

    public IObservable<Unit> Blocker
    {
        get { return _blocker; }
    }

    public void BlockComplete()
    {
        // Subscribers see only OnCompleted and never receive a value.
        _blocker.OnCompleted();
    }

    private void Awake()
    {
        _instance = this;
    }

    public static void Complete()
    {
        if (_instance)
        {
            _instance.BlockComplete();
        }
    }
}
