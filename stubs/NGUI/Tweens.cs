// Stand-in for NGUI's tweens: UITweener with TweenPosition and TweenAlpha. An enabled tween moves
// its factor from 0 to 1 (forward) or back (reverse) over its duration, on the unscaled clock; it
// lands exactly on its start or its end, disables itself and runs its onFinished delegates.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public float duration = 1f;

    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [System.NonSerialized] private bool mStarted;
    [System.NonSerialized] private float mFactor;
    [System.NonSerialized] private bool mReverse;
    [System.NonSerialized] private bool mNotifying;

    private void Start()
    {
        if (!mStarted) DoUpdate();
    }

    private void Update() { DoUpdate(); }

    private void OnDisable() { mStarted = false; }

    private void DoUpdate()
    {
        float delta = Time.unscaledDeltaTime;
        if (!mStarted)
        {
            delta = 0f;
            mStarted = true;
        }
        mFactor += duration == 0f ? (mReverse ? -1f : 1f) : (mReverse ? -delta : delta) / duration;
        if (duration == 0f || mFactor > 1f || mFactor < 0f)
        {
            mFactor = Mathf.Clamp01(mFactor);
            OnUpdate(mFactor);
            enabled = false;
            if (mNotifying) return;
            mNotifying = true;
            try
            {
                var finished = onFinished;
                onFinished = new List<EventDelegate>();
                EventDelegate.Execute(finished);
                foreach (var del in finished)
                    if (del != null && !onFinished.Contains(del)) onFinished.Add(del);
            }
            finally
            {
                mNotifying = false;
            }
        }
        else OnUpdate(mFactor);
    }

    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    private void Play(bool forward)
    {
        mReverse = !forward;
        if (!enabled)
        {
            enabled = true;
            mStarted = false;
        }
        DoUpdate();
    }

    /// <summary>Back to the start of the way it last played (its start, or its end when reversed).</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mReverse ? 1f : 0f;
        OnUpdate(mFactor);
    }

    /// <summary>Replaces the onFinished delegates with this one.</summary>
    public void SetOnFinished(EventDelegate.Callback del)
    {
        onFinished.Clear();
        onFinished.Add(new EventDelegate(del));
    }

    protected abstract void OnUpdate(float factor);
}

/// <summary>Moves its object's local position from (0, 0, 0) to its to position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = to * factor;
    }
}

/// <summary>Fades the alpha of the widget or panel on its object (or under it) from its from value to 1.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;

    protected override void OnUpdate(float factor)
    {
        var rect = GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>();
        if (rect != null) rect.alpha = from * (1f - factor) + factor;
    }
}
