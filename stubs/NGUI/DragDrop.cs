// Stand-in for NGUI's drag and drop: UIDragDropItem runs NGUI 3.x's drag lifecycle from the
// messages UICamera sends (press, drag start past the restriction, drag moves that follow the
// pointer, release) through the virtuals the game's items override; UIDragDropRoot names the
// transform dragged items move under.
using System;
using UnityEngine;

public class UIDragDropItem : MonoBehaviour
{
    public enum Restriction
    {
        None,
        Vertical
    }

    /// <summary>Vertical: a drag starts only if the pointer moved at least as far up or down as sideways.</summary>
    public Restriction restriction = Restriction.None;

    public bool interactable = true;

    [NonSerialized] protected Transform mTrans;
    [NonSerialized] protected Transform mParent;
    [NonSerialized] protected Collider mCollider;
    [NonSerialized] protected Collider2D mCollider2D;
    [NonSerialized] protected UIButton mButton;
    [NonSerialized] protected UIRoot mRoot;
    [NonSerialized] protected UIGrid mGrid;
    [NonSerialized] protected UITable mTable;
    [NonSerialized] protected UIDragScrollView mDragScrollView;
    [NonSerialized] protected bool mDragging;
    [NonSerialized] private bool mPressed;
    [NonSerialized] private UICamera.MouseOrTouch mTouch;

    protected virtual void Awake()
    {
        mTrans = transform;
        mCollider = GetComponent<Collider>();
        mCollider2D = GetComponent<Collider2D>();
    }

    protected virtual void Start()
    {
        mButton = GetComponent<UIButton>();
        mDragScrollView = GetComponent<UIDragScrollView>();
    }

    private void OnDisable()
    {
        if (mDragging) StopDragging(UICamera.hoveredObject);
    }

    /// <summary>Remembers the pointer that pressed the item, so only that one can drag it.</summary>
    protected virtual void OnPress(bool isPressed)
    {
        if (!interactable) return;
        if (isPressed)
        {
            if (mPressed) return;
            mTouch = UICamera.currentTouch;
            mPressed = true;
        }
        else if (mPressed && mTouch == UICamera.currentTouch)
        {
            mPressed = false;
            mTouch = null;
        }
    }

    private void OnDragStart()
    {
        if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
        var delta = mTouch != null ? mTouch.totalDelta : Vector2.zero;
        if (restriction == Restriction.Vertical && Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) return;
        StartDragging();
    }

    protected virtual void StartDragging()
    {
        if (!interactable || mDragging) return;
        mDragging = true;
        OnDragDropStart();
    }

    private void OnDrag(Vector2 delta)
    {
        if (!interactable || !mDragging || !enabled || mTouch != UICamera.currentTouch) return;
        OnDragDropMove(delta);
    }

    private void OnDragEnd()
    {
        if (!interactable || !enabled || mTouch != UICamera.currentTouch) return;
        StopDragging(UICamera.hoveredObject);
    }

    /// <summary>Ends a drag under way, dropping the item on the object given (or nothing).</summary>
    public void StopDragging(GameObject go)
    {
        if (!mDragging) return;
        mDragging = false;
        OnDragDropRelease(go);
    }

    /// <summary>Lifts the item out: scrolling and its collider off, under UIDragDropRoot.root if there
    /// is one; the grid or table it left closes the gap in the next frame.</summary>
    protected virtual void OnDragDropStart()
    {
        if (mDragScrollView != null) mDragScrollView.enabled = false;
        if (mButton != null) mButton.isEnabled = false;
        else if (mCollider != null) mCollider.enabled = false;
        else if (mCollider2D != null) mCollider2D.enabled = false;

        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        if (UIDragDropRoot.root != null) mTrans.parent = UIDragDropRoot.root;
        var pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;

        var tp = GetComponent<TweenPosition>();
        if (tp != null) tp.enabled = false;
        var sp = GetComponent<SpringPosition>();
        if (sp != null) sp.enabled = false;

        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;
    }

    /// <summary>Follows the pointer: the screen delta moves the item as far on screen, at its depth.</summary>
    protected virtual void OnDragDropMove(Vector2 delta)
    {
        var touch = UICamera.currentTouch;
        var cam = touch != null && touch.camera != null ? touch.camera : UICamera.CameraFor(gameObject);
        if (cam == null)
        {
            mTrans.localPosition += (Vector3)delta;
            return;
        }
        var screen = cam.WorldToScreenPoint(mTrans.position);
        mTrans.position = cam.ScreenToWorldPoint(screen + (Vector3)delta);
    }

    /// <summary>Puts the item down: its collider back on, back under the parent it was dragged from,
    /// whose grid or table lays it out in the next frame; scrolling comes back once this release is
    /// over. Then OnDragDropEnd.</summary>
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        if (mButton != null) mButton.isEnabled = true;
        else if (mCollider != null) mCollider.enabled = true;
        else if (mCollider2D != null) mCollider2D.enabled = true;

        mTrans.parent = mParent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);

        // Not at once: the OnPress(false) of this release, still to come, must not reach the scroll
        // view as the end of a drag of its own.
        if (mDragScrollView != null) Invoke(nameof(EnableDragScrollView), 0f);
        NGUITools.MarkParentAsChanged(gameObject);
        if (mTable != null) mTable.repositionNow = true;
        if (mGrid != null) mGrid.repositionNow = true;

        OnDragDropEnd();
    }

    protected virtual void OnDragDropEnd() { }

    private void EnableDragScrollView()
    {
        if (mDragScrollView != null) mDragScrollView.enabled = true;
    }
}

/// <summary>While enabled, dragged items move under this transform.</summary>
public class UIDragDropRoot : MonoBehaviour
{
    public static Transform root;

    static UIDragDropRoot()
    {
        Engine.Resetting += () => root = null;
    }

    private void OnEnable() { root = transform; }

    private void OnDisable()
    {
        if (root == transform) root = null;
    }
}
