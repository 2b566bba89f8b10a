/*
 * Controls a helper character panel that slides in, shows a line of text and plays voice clips.
 * Show lowers the music, activates the panel, starts the forward tween and a timer that calls
 * Hide. Hide restores the music and plays the tween back; after that, CompleteAnimation
 * deactivates the object and Closed fires. A tap during a show opens skipDialog and pauses audio,
 * and Finished and Show(clipKey) expose these steps as UniRx streams.
 */
using System;
using UniRx;
using UniRx.Triggers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TelvavelSpeakDialog : MonoBehaviour, IDialogCallbacks
{
    public TweenPosition tweenPos;
    public UILabel label;
    public HintDialog skipDialog;

    /// <summary>
    /// Taken from tweenPos on first use and cached.
    /// </summary>
    UISprite _telvavelIcon;
    /// <summary>
    /// A child copy of the helper sprite showing a sound icon, built once in Awake.
    /// </summary>
    UISprite _voiceIcon;
    /// <summary>
    /// Cycles through 0–3 and picks the next helper sprite in SetText.
    /// </summary>
    int _numTelvavelIcon;

    private ISubject<Unit> _closed = new Subject<Unit>();

    /// <summary>
    /// Gates TouchAnywhere; true from Awake and during a show, false after Hide.
    /// </summary>
    private bool _isActive;

    public bool IsVisible { get; set; }

    private void Awake()
    {
        _isActive = true;
        GetVoiceIcon();
        UpdateVoiceIconPosition();
        // Registers this object with skipDialog as its IDialogCallbacks.
        skipDialog.SubscribeCallbacks(this);
    }

    public IObservable<Unit> Finished
    {
        get
        {
            // Emits once, on whichever comes first: the object being disabled, or the user
            // answering true in skipDialog. Answers of false are skipped.
            return gameObject.OnDisableAsObservable()
                .Merge(skipDialog.UserChoice.Where(x => x).First().Select(_ => Unit.Default))
                .First();
        }
    }

    public IObservable<Unit> Closed
    {
        get
        {
            return _closed;
        }
    }

    private void GetTelvavelIcon()
    {
        if ( _telvavelIcon == null )
        {
            _telvavelIcon = tweenPos.GetComponent< UISprite >();
        }
    }

    private void GetVoiceIcon()
    {
        if ( _voiceIcon == null )
        {
            GetTelvavelIcon();
            // The copy is made from the helper sprite itself. Its TweenPosition is switched off so
            // only the parent moves, and its depth is one higher so it draws on top.
            _voiceIcon = Instantiate(_telvavelIcon);
            _voiceIcon.GetComponent<TweenPosition>().enabled = false;
            _voiceIcon.transform.parent = _telvavelIcon.transform;
            _voiceIcon.transform.localScale = Vector3.one;
            _voiceIcon.transform.localPosition = Vector3.zero;
            _voiceIcon.spriteName = "ico_sound_tutor";
            _voiceIcon.MakePixelPerfect();
            _voiceIcon.depth = _telvavelIcon.depth + 1;
        }
    }

    private void UpdateVoiceIconPosition()
    {
        GetVoiceIcon();
        // Places the icon half its width left of the parent's origin, at the parent's height minus
        // twice its own. For example, parent height 200 and a 40×40 icon give (-20, 120).
        _voiceIcon.transform.localPosition = new Vector3(-_voiceIcon.localSize.x / 2, _telvavelIcon.localSize.y - _voiceIcon.localSize.y * 2);
    }

    public void SetLabelVisible(bool visible)
    {
        if (label != null)
            label.transform.parent.gameObject.SetActive(visible);
    }

    public void SetText(string text)
    {
        // меняем иконку.
        GetTelvavelIcon();
        // Counter 0 gives "ico_help_", and 1–3 give "ico_help_1" to "ico_help_3". After the label
        // is set the counter advances, wrapping back to 0 after 3.
        _telvavelIcon.spriteName = "ico_help_" + (_numTelvavelIcon > 0 ? _numTelvavelIcon.ToString() : string.Empty);
        _telvavelIcon.MakePixelPerfect();
        UpdateVoiceIconPosition();

        if (label)
            label.text = text;

        ++_numTelvavelIcon;
        _numTelvavelIcon %= 4;
    }

    public IObservable<Unit> Show(string clipKey)
    {
        // On subscribe the panel is shown with no time limit. The voice plays, then the panel
        // hides and the stream waits for the object to be disabled; Closed ends it early.
        return AudioManager.PlayZenriviaVoice(clipKey)
            .Concat(HideObservalbe())
            .DoOnSubscribe(() => Show(float.MaxValue))
            .TakeUntil(Closed);
    }

    public void Show(float duration = float.MaxValue)
    {
        _isActive = true;
        AudioManager.SetMusicVolumePercent(0.15f);

        SetActive(true);
        GetTelvavelIcon(); 

        // Resets the sprite to the base help image, whatever step the SetText cycle is on.
        _telvavelIcon = tweenPos.GetComponent<UISprite>();
        _telvavelIcon.spriteName = "ico_help_";
        _telvavelIcon.MakePixelPerfect();

        IsVisible = true;

        tweenPos.PlayForward();

        // Stops any earlier hide timer so only the latest duration counts.
        if (_waitAndHide != null)
        {
            StopCoroutine(_waitAndHide);
        }

        _waitAndHide = WaitAndHide(duration);
        StartCoroutine(_waitAndHide);
    }

    private IEnumerator _waitAndHide;
    IEnumerator WaitAndHide(float duration)
    {
        yield return new WaitForSeconds(duration);

        // If the skip prompt is still open when time runs out, Deny resumes the paused audio
        // before hiding.
        if (skipDialog.gameObject.activeSelf)
            Deny();

        Hide();
    }

    public void Hide()
    {
        _isActive = false;
        AudioManager.RestoreMusicVolume();
        IsVisible = false;

        tweenPos.PlayReverse();

    }

    public IObservable<Unit> HideObservalbe()
    {
        // Hide is run on subscribe and the stream then emits nothing until the object is disabled;
        // it emits once then and ends.
        return Observable.Create<Unit>(observer =>
        {
            Hide();
            observer.OnCompleted();
            return Disposable.Empty;
        })
        .Concat(gameObject.OnDisableAsObservable().First());
    }

    public void TouchAnywhere()
    {
        // Ignored once hidden, so taps during the reverse tween do not reopen the skip prompt.
        if (!_isActive)
        {
            return;
        }

        skipDialog.Show(true, false);

        AudioManager.PauseAllSounds();
        AudioManager.PauseTelvavelVoice();
    }

    public void Deny()
    {
        skipDialog.Hide();
        AudioManager.ResumeAllSounds();
        AudioManager.ResumeTelvavelVoice();
    }
 
    public void Apply()
    {
        // Confirming the skip closes the prompt and hides the panel.
        skipDialog.Hide();
        Hide();
    }

    public void CompleteAnimation()
    {
        // Deactivates only while hidden, so a call during a show leaves the panel up.
        if (!IsVisible)
            SetActive(false);
    }

    public void SetActive(bool active)
    {
        gameObject.SetActive(active);

        // Deactivation is what signals Closed, which ends any Show(clipKey) stream.
        if (!active)
            _closed.OnNext(Unit.Default);
    }
}
