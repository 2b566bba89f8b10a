/*
 * Runs a tutorial overlay with a skip confirmation dialog. Every Show variant ends in
 * ShowImmediate, which activates the object, lowers music, and subscribes to the skip dialog's
 * choices and the Escape key. All of those subscriptions go into one CompositeDisposable that
 * HideImmediate and OnDestroy clear. A confirmed skip sets _finished, waits for the dialog to
 * close plus one frame, and then stops audio and hides. Deactivating through SetActive raises
 * Closed.
 */
using System;
using UnityEngine;
using UniRx;
using UniRx.Triggers;

public class TutorialDialog : MonoBehaviour
{
    [SerializeField] private HintDialog _skipDialog;

    private bool                    _hideWithFade;
    private bool                    _finished;
    private CompositeDisposable     _subscription = new CompositeDisposable();
    private ISubject<Unit>          _closed = new Subject<Unit>();

    private void SkipClicked()
    {
        AudioManager.StopAllSounds();
        AudioManager.StopTelvavelVoice();
        Hide();
    }

    private void CancelSkipClicked()
    {
    	_skipDialog.Hide();
    	AudioManager.ResumeAllSounds();
        AudioManager.ResumeTelvavelVoice();
    	AudioListener.pause = false;
    }
    
    /// <summary>
    /// Forwards the skip dialog's StateChanged stream, so it reports whether the skip dialog is
    /// showing, which is what pauses the tutorial.
    /// </summary>
    public IObservable<bool> Paused
    {
        get { return _skipDialog.StateChanged; }
    }
    
    /// <summary>
    /// Emits true on every enable and false on every disable. Each read builds a new merged stream.
    /// </summary>
    public IObservable<bool> Active
    {
        get
        {
            return Observable.Merge(
                gameObject.OnEnableAsObservable().Select(_ => true), 
                gameObject.OnDisableAsObservable().Select(_ => false));
        }
    }
    
    /// <summary>
    /// The sequence is fade in, then activate the dialog, then run the caller's stream to
    /// completion, then fade out. A null stream falls back to the Action overload with no callback.
    /// </summary>
    public IObservable<Unit> ShowObservable(IObservable<Unit> onFadeIn)
    {
		if(onFadeIn == null)
			return ShowObservable();

        return SceneFadeTransition.FadeIn()
            .DoOnCompleted(ShowImmediate)
            .Concat(onFadeIn)
            .Concat(SceneFadeTransition.FadeOut());
    }
     
    public IObservable<Unit> ShowObservable(System.Action onFadeIn = null)
    {
        return SceneFadeTransition.FadeIn()
            .DoOnCompleted(
                    () =>
                    {
                        ShowImmediate();
                        if (onFadeIn != null)
                            onFadeIn();
                    })
            .Concat(SceneFadeTransition.FadeOut());
    }
    
    /// <summary>
    /// With fadeOnShow false, the Empty stream completes right after its subscribe action, so the
    /// dialog shows on subscription with no fade. In both branches the flags are set only when the
    /// stream is subscribed, not when it is built.
    /// </summary>
    public IObservable<Unit> ShowObservable(bool fadeOnShow, bool fadeOnHide, System.Action onFadeIn)
    {
        if(fadeOnShow)
            return SceneFadeTransition.FadeIn()
                .DoOnSubscribe(
                    () =>
                    {
                        _hideWithFade = fadeOnHide;
                        _finished = false;
                    })
                .DoOnCompleted(
                    () =>
                    {
                        ShowImmediate();
                        if (onFadeIn != null)
                            onFadeIn();
                    })
                .Concat(SceneFadeTransition.FadeOut());
            
        return Observable.Empty<Unit>()
            .DoOnSubscribe(()=>
                {
                    _hideWithFade = fadeOnHide;
                    _finished = false;
                    ShowImmediate();
                    if (onFadeIn != null)
                        onFadeIn();
                });
    }
    
    
    /// <summary>
    /// Unlike the ShowObservable overloads, this subscribes at once and adds the fade sequence to
    /// _subscription. A Hide before the fade-out finishes disposes that sequence.
    /// </summary>
    public void Show(bool fadeOnShow = true, bool fadeOnHide = true, System.Action onFadeIn = null)
    {
        _hideWithFade = fadeOnHide;
        _finished = false;
        
        if (fadeOnShow)
        {
            SceneFadeTransition
                .FadeIn()
                .DoOnCompleted(
                    () =>
                    {
                        ShowImmediate();
                        if (onFadeIn != null)
                            onFadeIn();
                    })
                .Concat(SceneFadeTransition.FadeOut())
                .Subscribe(_=>{}, e => Debug.LogException(e))
                .AddTo(_subscription);
        }
        else
        {
            ShowImmediate();
            if (onFadeIn != null)
                onFadeIn();
        }
    }

    /// <summary>
    /// Calling this again adds another set of choice and Escape subscriptions. They are dropped
    /// only when _subscription is cleared.
    /// </summary>
    private void ShowImmediate()
    {
        SetActive(true);
        _finished = false;

        var userChoiceStream = _skipDialog.UserChoice;

		AudioManager.SetMusicVolumePercent(0.15f);

        // A false choice means skipping was declined. It resumes audio and unpauses the listener
        // every time it occurs, not just once.
        userChoiceStream
            .Where(x => !x)
            .Subscribe(_ => CancelSkipClicked())
            .AddTo(_subscription);
        
        // Only the first true choice counts. The dialog is hidden, the chain waits for
        // StateChanged to report false, then waits one more frame before the completion handler
        // SkipClicked stops audio and hides this dialog.
        userChoiceStream
            .First(x => x)
            .Do(_ =>
                {
                    _finished = true;
                    _skipDialog.Hide();
                })
            .Concat(_skipDialog.StateChanged.First(x => !x))
            .DelayFrame(1)
            .Subscribe(_ => {}, e => Debug.LogException(e), SkipClicked)
            .AddTo(_subscription);


        // Escape is polled each frame until the first confirmed skip. With timeScale at 0 it is
        // treated as declining the skip; otherwise it opens the skip dialog.
        this.gameObject.UpdateAsObservable()
            .Where(_=> Input.GetKeyDown(KeyCode.Escape))
            .TakeUntil(userChoiceStream.First(x => x))
            .Subscribe(
                _ =>
                {
                    if (Time.timeScale == 0)
                        CancelSkipClicked();
                    else
                        SkipClick();
                })
            .AddTo(_subscription);
    }
    

    private void OnDestroy()
    {
        _subscription.Clear();
    }

    public void Hide()
    {
        HideImmediate();
    }
    
    private void HideImmediate()
    {
        _subscription.Clear();
		AudioManager.RestoreMusicVolume();
        SetActive(false);
    }

    /// <summary>
    /// HideImmediate runs when the fade-out is subscribed, which happens only after the fade-in and
    /// the caller's stream have both completed.
    /// </summary>
    public IObservable<Unit> HideObservable(IObservable<Unit> between)
    {
        return SceneFadeTransition.FadeIn()
            .Concat(between)
            .Concat(SceneFadeTransition.FadeOut().DoOnSubscribe(HideImmediate));
    }
    
    public IObservable<Unit> HideObservable()
    {
        return SceneFadeTransition.FadeIn()
            .DoOnCompleted(HideImmediate)
            .Concat(SceneFadeTransition.FadeOut());
    }

    /// <summary>
    /// Emits one Unit and completes, on whichever comes first: the object being disabled or the
    /// first confirmed skip.
    /// </summary>
    public IObservable<Unit> Finished
    {
        get
        {
            return Observable.Merge(
                    this.gameObject.OnDisableAsObservable(),
                    _skipDialog.UserChoice.Where(x => x).FirstOrDefault().Select(_ => Unit.Default))
                .First();
        }
    }

    public IObservable<Unit> Closed
    {
        get { return _closed; }
    }

    /// <summary>
    /// Does nothing while the skip dialog is already visible or after a skip was confirmed.
    /// Otherwise it pauses sounds before showing the dialog.
    /// </summary>
    public void SkipClick()
    {
        if(_skipDialog.IsDialogVisible.Value || _finished)
            return;

        AudioManager.PauseAllSounds();
		AudioManager.PauseTelvavelVoice();


        _skipDialog.Show(skipSound: false, skip: true);
    }

    /// <summary>
    /// Closed fires on every deactivation through this method, including each Hide.
    /// </summary>
    private void SetActive(bool active)
    {
        gameObject.SetActive(active);
        if (!active)
            _closed.OnNext(Unit.Default);
    }
}
