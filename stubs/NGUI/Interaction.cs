// Stand-in for NGUI's interaction components: EventDelegate (a callback, or a method called by name
// on a MonoBehaviour), UIButtonColor and UIButton (state colours, the normal sprite, onClick; a
// button is enabled through its collider), UISlider (a value with onChange), UIEventTrigger and
// UIEventListener (delegates run from the messages UICamera sends).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    [SerializeField] private MonoBehaviour mTarget;
    [SerializeField] private string mMethodName;
    [NonSerialized] private Callback mCallback;

    public EventDelegate(Callback call) { mCallback = call; }

    /// <summary>Calls the target's method of this name (public or not, without arguments) when run.</summary>
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    /// <summary>Runs the delegate; false if there is nothing to call (no callback, or a destroyed target).</summary>
    internal bool Execute()
    {
        if (mCallback != null)
        {
            mCallback();
            return true;
        }
        if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
        if (!Messages.Has(mTarget, mMethodName))
        {
            Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + " to call.");
            return false;
        }
        Messages.Send(mTarget, mMethodName);
        return true;
    }

    /// <summary>Runs each delegate of the list in order; one that throws is logged and the rest still run.</summary>
    internal static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var del in list.ToArray())
        {
            if (del == null) continue;
            try
            {
                del.Execute();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

/// <summary>Tints the widget on its object by state: the default colour, pressed or disabled.
/// Colours change at once.</summary>
public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Pressed,
        Disabled
    }

    /// <summary>The game's buttons keep and set it; nothing here hovers, so it is never shown.</summary>
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);

    private static readonly Color PressedColor = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);

    public Color disabledColor = Color.grey;

    [NonSerialized] internal State mState = State.Normal;
    [NonSerialized] internal UIWidget mWidget;
    [NonSerialized] private Color mDefaultColor = Color.white;
    [NonSerialized] internal bool mInitDone;

    public Color defaultColor
    {
        get
        {
            if (!mInitDone) OnInit();
            return mDefaultColor;
        }
        set
        {
            if (!mInitDone) OnInit();
            mDefaultColor = value;
            ApplyColor();
        }
    }

    public virtual bool isEnabled
    {
        get { return enabled; }
        set { enabled = value; }
    }

    internal virtual void OnInit()
    {
        mInitDone = true;
        mWidget = GetComponent<UIWidget>();
        if (mWidget != null) mDefaultColor = mWidget.color;
    }

    private void Awake()
    {
        if (!mInitDone) OnInit();
    }

    private void OnEnable()
    {
        if (!isEnabled) SetState(State.Disabled, true);
    }

    private void OnDisable()
    {
        if (mInitDone) SetState(State.Normal, true);
    }

    private void OnPress(bool isPressed)
    {
        if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
    }

    public virtual void SetState(State state, bool instant)
    {
        if (!mInitDone) OnInit();
        if (mState == state) return;
        mState = state;
        ApplyColor();
    }

    private void ApplyColor()
    {
        if (mWidget == null) return;
        switch (mState)
        {
            case State.Pressed: mWidget.color = PressedColor; break;
            case State.Disabled: mWidget.color = disabledColor; break;
            default: mWidget.color = mDefaultColor; break;
        }
    }
}

/// <summary>A button: a click runs onClick while it is enabled, which is while its collider is.</summary>
public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    [NonSerialized] private UISprite mSprite;
    [NonSerialized] private string mNormalSprite;
    [NonSerialized] private bool mClicking;

    /// <summary>Enabled while the component and the collider (3-D or 2-D) on its object are; setting it
    /// turns the collider on or off (the component, if there is none) and shows the state.</summary>
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            var col = GetComponent<Collider>();
            if (col != null && col.enabled) return true;
            var col2D = GetComponent<Collider2D>();
            return col2D != null && col2D.enabled;
        }
        set
        {
            if (isEnabled == value) return;
            var col = GetComponent<Collider>();
            var col2D = GetComponent<Collider2D>();
            if (col != null) col.enabled = value;
            else if (col2D != null) col2D.enabled = value;
            else
            {
                enabled = value;
                return;
            }
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    /// <summary>The sprite the button's own sprite shows in its normal state.</summary>
    public string normalSprite
    {
        get
        {
            if (!mInitDone) OnInit();
            return mNormalSprite;
        }
        set
        {
            if (!mInitDone) OnInit();
            mNormalSprite = value;
            if (mState == State.Normal && mSprite != null) mSprite.spriteName = value;
        }
    }

    internal override void OnInit()
    {
        base.OnInit();
        mSprite = mWidget as UISprite;
        if (mSprite != null) mNormalSprite = mSprite.spriteName;
    }

    /// <summary>This stand-in has no hover, pressed or disabled sprites: every state shows the normal one.</summary>
    public override void SetState(State state, bool instant)
    {
        base.SetState(state, instant);
        if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite)) mSprite.spriteName = mNormalSprite;
    }

    private void OnClick()
    {
        if (mClicking || !isEnabled) return;
        mClicking = true;
        try
        {
            EventDelegate.Execute(onClick);
        }
        finally
        {
            mClicking = false;
        }
    }
}

/// <summary>A slider's value, from 0 to 1; a change runs onChange while the slider is active.</summary>
public class UISlider : MonoBehaviour
{
    [SerializeField] private float mValue = 1f;

    public List<EventDelegate> onChange = new List<EventDelegate>();

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            if (NGUITools.GetActive(this)) EventDelegate.Execute(onChange);
        }
    }
}

/// <summary>Runs its delegate lists when UICamera presses, releases or clicks its object.</summary>
public class UIEventTrigger : MonoBehaviour
{
    public List<EventDelegate> onPress = new List<EventDelegate>();

    public List<EventDelegate> onRelease = new List<EventDelegate>();

    public List<EventDelegate> onClick = new List<EventDelegate>();

    private void OnPress(bool pressed) { EventDelegate.Execute(pressed ? onPress : onRelease); }

    private void OnClick() { EventDelegate.Execute(onClick); }
}

/// <summary>Hands the drag messages UICamera sends its object to code-side delegates.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public VectorDelegate onDrag;

    private void OnDrag(Vector2 delta) { onDrag?.Invoke(gameObject, delta); }

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}
