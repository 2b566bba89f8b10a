// Stand-in for NGUI's layout and motion: UIGrid and UITable lay their children out (on Start, on
// Reposition and the frame after repositionNow is set); UIScrollView moves its panel's content
// when dragged (through UIDragScrollView) or told to, and springs it back inside its clip region
// on release (no momentum); UICenterOnChild springs the nearest child to the panel's centre; SpringPanel and
// SpringPosition close the gap to their target a little each frame and stop there.
using System.Collections.Generic;
using UnityEngine;

/// <summary>What grids and tables share: the children they lay out, and a layout asked for the next frame.</summary>
public abstract class UIWidgetContainer : MonoBehaviour
{
    /// <summary>Inactive children keep no cell.</summary>
    public bool hideInactive;

    [System.NonSerialized] protected bool mReposition;

    /// <summary>Lays the children out in the next frame.</summary>
    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    public List<Transform> GetChildList()
    {
        var list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        return list;
    }
}

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical
    }

    public Arrangement arrangement = Arrangement.Horizontal;

    public float cellWidth = 200f;

    public float cellHeight = 200f;

    /// <summary>Children move to their cells with a SpringPosition instead of jumping.</summary>
    public bool animateSmoothly;


    private void Start()
    {
        bool smooth = animateSmoothly;
        animateSmoothly = false;
        Reposition();
        animateSmoothly = smooth;
        enabled = false;
    }

    private void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    public virtual void Reposition()
    {
        ResetPosition(GetChildList());
    }

    /// <summary>Puts the children in one line of cells: left to right (Horizontal) or downwards (Vertical).</summary>
    protected virtual void ResetPosition(List<Transform> list)
    {
        mReposition = false;
        int i = 0;
        foreach (var t in list)
        {
            float depth = t.localPosition.z;
            var pos = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * i, 0f, depth)
                : new Vector3(0f, -cellHeight * i, depth);
            if (animateSmoothly && (t.localPosition - pos).sqrMagnitude >= 0.0001f)
                SpringPosition.Begin(t.gameObject, pos, 15f).ignoreTimeScale = true;
            else t.localPosition = pos;
            i++;
        }
    }
}

public class UITable : UIWidgetContainer
{
    public delegate void OnReposition();

    public UITable()
    {
        hideInactive = true;
    }

    public bool keepWithinPanel;

    public OnReposition onReposition;

    [System.NonSerialized] protected UIPanel mPanel;
    [System.NonSerialized] protected bool mInitDone;

    protected virtual void Init()
    {
        mInitDone = true;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
    }

    private void Start()
    {
        Init();
        Reposition();
        enabled = false;
    }

    private void LateUpdate()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    public virtual void Reposition()
    {
        if (!mInitDone && NGUITools.GetActive(this)) Init();
        mReposition = false;
        var children = GetChildList();
        if (children.Count > 0) LayOut(children);
        if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(transform, true);
        onReposition?.Invoke();
    }

    /// <summary>Puts the children in one row from the top left, each in a cell as wide as the box
    /// around its widgets and its own origin.</summary>
    private void LayOut(List<Transform> children)
    {
        float xOffset = 0f;
        foreach (var t in children)
        {
            var b = NGUIMath.CalculateRelativeWidgetBounds(t, t, !hideInactive);
            var scale = t.localScale;
            b.SetMinMax(Vector3.Scale(b.min, scale), Vector3.Scale(b.max, scale));
            var cell = new Bounds();
            cell.Encapsulate(b);
            var pos = t.localPosition;
            pos.x = xOffset + b.extents.x - b.center.x;
            pos.y = -b.extents.y - b.center.y;
            t.localPosition = pos;
            xOffset += cell.size.x;
        }
    }
}

/// <summary>
/// A scroll view: the panel on the same object shows part of the content below it. Dragging moves
/// the panel's transform sideways and the clip region the opposite way, so the content slides under
/// a clip that stays put; on release the content springs back inside the clip (or, with a
/// UICenterOnChild, onto the nearest child). There is no momentum: a flick stops where it is let go.
/// </summary>
[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
    /// <summary>How far the content moves, in the panel's units, for one unit of Scroll.</summary>
    private const float ScrollStep = 100f;

    [System.NonSerialized] private bool mPressed;
    [System.NonSerialized] internal UICenterOnChild centerOnChild;

    internal UIPanel panel { get { return GetComponent<UIPanel>(); } }

    /// <summary>The content's box in the scroll view's space.</summary>
    internal Bounds bounds { get { return NGUIMath.CalculateRelativeWidgetBounds(transform, transform); } }

    /// <summary>Puts the content's top left corner at the clip's top left corner.</summary>
    public void ResetPosition()
    {
        if (!NGUITools.GetActive(this)) return;
        SetDragAmount(0f, 0f, false);
        SetDragAmount(0f, 0f, true);
    }

    /// <summary>Scrolls to a fraction of the content, x, from its left edge (0) to its right (1); the
    /// content moves only sideways, so y is not used.</summary>
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        var p = panel;
        DisableSpring();
        var b = bounds;
        if (b.min.x == b.max.x || b.min.y == b.max.y) return;
        var clip = p.finalClipRegion;
        float hx = clip.z * 0.5f;
        float ox = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x);
        if (!updateScrollbars)
        {
            var pos = transform.localPosition;
            pos.x += clip.x - ox;
            transform.localPosition = pos;
        }
        clip.x = ox;
        p.clipOffset = new Vector2(clip.x - p.baseClipRegion.x, clip.y - p.baseClipRegion.y);
    }

    /// <summary>There are no scroll bars here: the content's bounds are measured whenever they are needed.</summary>
    public void UpdateScrollbars(bool recalculateBounds) { }

    /// <summary>Moves the content by a world-space offset.</summary>
    public void MoveAbsolute(Vector3 absolute)
    {
        var a = transform.InverseTransformPoint(absolute);
        var b = transform.InverseTransformPoint(Vector3.zero);
        MoveRelative(a - b);
    }

    internal void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var p = panel;
        p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
    }

    /// <summary>The scroll wheel: moves the content sideways, then springs it back inside the clip.</summary>
    public void Scroll(float delta)
    {
        if (!NGUITools.GetActive(this)) return;
        DisableSpring();
        var step = -delta * ScrollStep;
        MoveRelative(new Vector3(step, 0f, 0f));
        RestrictWithinBounds(false);
    }

    internal void Press(bool pressed)
    {
        if (!NGUITools.GetActive(this)) return;
        if (pressed)
        {
            mPressed = true;
            DisableSpring();
            return;
        }
        if (!mPressed) return;
        mPressed = false;
        if (NGUITools.GetActive(centerOnChild)) centerOnChild.Recenter();
        else RestrictWithinBounds(false);
    }

    /// <summary>Follows the pointer: the screen delta becomes a world offset at the panel's depth.</summary>
    internal void Drag(Vector2 delta)
    {
        if (!mPressed || !NGUITools.GetActive(this)) return;
        var touch = UICamera.currentTouch;
        var cam = touch != null ? touch.camera : UICamera.CameraFor(gameObject);
        if (cam == null) return;
        var screen = cam.WorldToScreenPoint(transform.position);
        var offset = cam.ScreenToWorldPoint(screen + (Vector3)delta) - cam.ScreenToWorldPoint(screen);
        var local = transform.InverseTransformDirection(offset);
        local.y = 0f;
        local.z = 0f;
        MoveAbsolute(transform.TransformDirection(local));
    }

    /// <summary>Springs the content back inside the clip region; true if it had to move.</summary>
    internal bool RestrictWithinBounds(bool instant)
    {
        var b = bounds;
        var constraint = panel.CalculateConstrainOffset(b.min, b.max);
        constraint.y = 0f;
        if (constraint.sqrMagnitude <= 0.1f) return false;
        if (instant) MoveRelative(constraint);
        else
        {
            var pos = transform.localPosition + constraint;
            SpringPanel.Begin(gameObject, new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), pos.z), 8f);
        }
        return true;
    }

    private void DisableSpring()
    {
        var sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }
}

/// <summary>Passes presses and drags on its object to a scroll view (its own, or the one above it).</summary>
public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    private void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    private void OnPress(bool pressed)
    {
        if (scrollView && enabled && gameObject.activeInHierarchy) scrollView.Press(pressed);
    }

    private void OnDrag(Vector2 delta)
    {
        if (scrollView && NGUITools.GetActive(this)) scrollView.Drag(delta);
    }
}

/// <summary>Springs the scroll view above it so that the child of this object nearest the panel's
/// centre comes to the centre; on Start, on Recenter and when a drag of the scroll view ends.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnCenterCallback(GameObject centeredObject);

    public float springStrength = 8f;

    public SpringPanel.OnFinished onFinished;

    public OnCenterCallback onCenter;

    [System.NonSerialized] private UIScrollView mScrollView;

    private void Start() { Recenter(); }

    private void OnEnable()
    {
        if (!mScrollView) return;
        mScrollView.centerOnChild = this;
        Recenter();
    }

    private void OnDisable()
    {
        if (mScrollView && mScrollView.centerOnChild == this) mScrollView.centerOnChild = null;
    }

    public void Recenter()
    {
        if (mScrollView == null)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
            if (mScrollView == null)
            {
                Debug.LogWarning("UICenterOnChild on " + name + " has no UIScrollView above it: turned off.", this);
                enabled = false;
                return;
            }
            mScrollView.centerOnChild = this;
        }
        var panel = mScrollView.panel;
        if (transform.childCount == 0) return;
        var corners = panel.worldCorners;
        var panelCenter = (corners[2] + corners[0]) * 0.5f;
        Transform closest = null;
        float min = float.MaxValue;
        for (int i = 0; i < transform.childCount; i++)
        {
            var t = transform.GetChild(i);
            if (!t.gameObject.activeInHierarchy) continue;
            float sqrDist = (t.position - panelCenter).sqrMagnitude;
            if (sqrDist < min)
            {
                min = sqrDist;
                closest = t;
            }
        }
        GameObject centered = null;
        if (closest != null)
        {
            var panelTrans = panel.transform;
            centered = closest.gameObject;
            var offset = panelTrans.InverseTransformPoint(closest.position) - panelTrans.InverseTransformPoint(panelCenter);
            offset.y = 0f;
            offset.z = 0f;
            SpringPanel.Begin(panel.gameObject, panelTrans.localPosition - offset, springStrength).onFinished = onFinished;
        }
        onCenter?.Invoke(centered);
    }
}

/// <summary>Moves a panel's transform to its target on the unscaled clock, shifting the clip region
/// back so that only the content moves; disables itself there and calls onFinished.</summary>
[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;

    [System.NonSerialized] internal float strength = 10f;
    [System.NonSerialized] internal OnFinished onFinished;

    private void Update()
    {
        var before = transform.localPosition;
        var after = NGUIMath.SpringLerp(before, target, strength, RealTime.deltaTime);
        bool arrived = (after - target).sqrMagnitude < 0.01f;
        if (arrived)
        {
            after = target;
            enabled = false;
        }
        transform.localPosition = after;
        var panel = GetComponent<UIPanel>();
        var offset = after - before;
        panel.clipOffset = new Vector2(panel.clipOffset.x - offset.x, panel.clipOffset.y - offset.y);
        if (arrived) onFinished?.Invoke();
    }

    internal static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPanel>() ?? go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}

/// <summary>Moves its object's local position to a target, a spring step each frame, then disables itself.</summary>
public class SpringPosition : MonoBehaviour
{
    /// <summary>On the unscaled clock (RealTime) instead of the scaled one.</summary>
    public bool ignoreTimeScale;

    /// <summary>The game's grids set it; nothing here reads it.</summary>
    public bool updateScrollView;

    [System.NonSerialized] internal Vector3 target;
    [System.NonSerialized] internal float strength = 10f;
    [System.NonSerialized] private float mThreshold;

    private void Update()
    {
        float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        var t = transform;
        if (mThreshold == 0f) mThreshold = (target - t.localPosition).sqrMagnitude * 0.00001f;
        t.localPosition = NGUIMath.SpringLerp(t.localPosition, target, strength, delta);
        if (mThreshold >= (target - t.localPosition).sqrMagnitude)
        {
            t.localPosition = target;
            enabled = false;
        }
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        var sp = go.GetComponent<SpringPosition>() ?? go.AddComponent<SpringPosition>();
        sp.target = pos;
        sp.strength = strength;
        if (!sp.enabled)
        {
            sp.mThreshold = 0f;
            sp.enabled = true;
        }
        return sp;
    }
}
