/*
 * Base for minigame tutorials: StartTutorial shows the shared TutorialDialog, then runs the
 * subclass's Steps until the dialog closes. While active, it pauses or resumes voice audio as the
 * dialog reports its pause state. However the run ends, it marks the active minigame's tutorial
 * complete, sends a tutorial-skip statistic and clears CoreData's tutorial flag.
 */
using System;
using UniRx;
using UnityEngine;

// ReSharper disable once CheckNamespace
public abstract class GeneralTutorial : MonoBehaviour, ITutorial
{
    protected TutorialDialog _tutorialDialog;
    private bool _isActive;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    public bool IsActive { 
        get {
            return _isActive;
        }
        // Setting true subscribes to Paused; setting false leaves that subscription alone, and it
        // is removed only by StartTutorial or by Finished completing.
        private set
        {
            _isActive = value;
            if (_isActive)
            {
                _tutorialDialog.Paused.Subscribe(
                    state =>
                    {
                        if (state)
                        {
                            AudioManager.PauseTelvavelVoice();
                        }
                        else
                        {
                            AudioManager.ResumeTelvavelVoice();
                        }
                    }).AddTo(_subscriptions);
            }
        }
    }

    private IObservable<Unit> TutorialClosed
    {
        get { return _tutorialDialog.Closed.First(); }
    }

    private void Awake()
    {
        var miniGameUI = FindObjectOfType<MiniGameUI>();
        // Includes inactive children because the dialog may be hidden; if no MiniGameUI is in the
        // scene this line throws.
        _tutorialDialog = miniGameUI.GetComponentInChildren<TutorialDialog>(true);
        OnAwake();
    }

    protected virtual void OnAwake(){}

    public IObservable<Unit> StartTutorial(bool firstLaunch)
    {
        // Drops subscriptions from a previous run before adding new ones.
        _subscriptions.Clear();
        // Only completion matters: it clears every subscription, including the Paused handler.
        _tutorialDialog.Finished.Subscribe((e) =>
        {
            
        }, e => Debug.LogException(e),
            () =>
            {
                _subscriptions.Clear();
            }).AddTo(_subscriptions);
        // Steps start only after the dialog's show observable completes, and TakeUntil cuts them
        // off as soon as the dialog closes.
        return _tutorialDialog.ShowObservable(!firstLaunch, true, PrepareScreen)
            .Concat(
                Steps()            
                    .TakeUntil(TutorialClosed))
            .DoOnSubscribe(() => IsActive = true)
                .Finally(() =>
                {
                    // Finally runs on completion, error or disposal alike.
                    IsActive = false;
                    var coreData = CoreData.Instance;
                    if (coreData.activeMiniGame != CoreData.eMiniGame.NONE)
                    {
                        coreData.TutorialComplete(coreData.activeMiniGame);
                        GVStatistics.Instance.TutorialSkipEvent(coreData.activeMiniGame.ToString());
                    }
                    CoreData.Instance.isTutorial = false;
                });
    }

    protected abstract IObservable<Unit> Steps();
    protected abstract void PrepareScreen();
}
