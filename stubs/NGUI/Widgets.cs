// Stand-in for NGUI's widgets and their containers: UIRect, UIWidget, UIBasicSprite, UISprite,
// UITexture, UILabel, UIPanel, UIRoot, UIAtlas and UIDrawCall. Widgets keep their values (sprite,
// text, texture, size, pivot, depth, colour, aspect ratio) and size their box collider; a panel
// keeps its depth, alpha and clip region and pulls content into it; the root scales the UI to
// the screen as NGUI's flexible root does. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }

    public Transform cachedTransform { get { return transform; } }

    public UIRoot root { get { return NGUITools.FindInParents<UIRoot>(gameObject); } }
}

public class UIWidget : UIRect
{
    public enum Pivot
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum AspectRatioSource
    {
        Free,
        BasedOnWidth,
        BasedOnHeight
    }

    [SerializeField] private int mWidth = 100;
    [SerializeField] private int mHeight = 100;
    [SerializeField] private int mDepth;
    [SerializeField] private Color mColor = Color.white;
    [SerializeField] private Pivot mPivot = Pivot.Center;
    [SerializeField] private AspectRatioSource mAspectSource = AspectRatioSource.Free;
    [SerializeField] private float mAspectRatio = 1f;

    /// <summary>When set, every change of size fits the box collider on this object to the widget.</summary>
    public bool autoResizeBoxCollider;

    public int width
    {
        get { return mWidth; }
        set { if (mAspectSource != AspectRatioSource.BasedOnHeight) SetDimensions(value, mHeight); }
    }

    public int height
    {
        get { return mHeight; }
        set { if (mAspectSource != AspectRatioSource.BasedOnWidth) SetDimensions(mWidth, value); }
    }

    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public Color color { get { return mColor; } set { mColor = value; } }

    public override float alpha
    {
        get { return mColor.a; }
        set { mColor.a = value; }
    }

    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    /// <summary>Which side follows the other through aspectRatio; Free lets the ratio follow the size.</summary>
    public AspectRatioSource keepAspectRatio
    {
        get { return mAspectSource; }
        set
        {
            mAspectSource = value;
            ApplyAspect();
        }
    }

    /// <summary>Width over height.</summary>
    public float aspectRatio
    {
        get { return mAspectRatio; }
        set
        {
            mAspectRatio = value;
            ApplyAspect();
        }
    }

    /// <summary>The texture the widget draws with (a UITexture's own, a UISprite's atlas's); other widgets have none.</summary>
    public virtual Texture mainTexture { get { return null; } set { } }

    /// <summary>The batch this widget is drawn in; null unless an active widget sits under a panel.</summary>
    public UIDrawCall drawCall
    {
        get
        {
            if (!isActiveAndEnabled || panel == null) return null;
            var order = FindObjectsOfType<UIWidget>().Where(w => w.enabled && w.panel != null)
                .OrderBy(w => w.panel.depth).ThenBy(w => w.depth).ThenBy(w => w.GetInstanceID()).ToList();
            return new UIDrawCall { renderQueue = UIDrawCall.StartingRenderQueue + order.IndexOf(this) };
        }
    }

    internal UIPanel panel { get { return NGUITools.FindInParents<UIPanel>(gameObject); } }

    /// <summary>Which widget wins a touch: the panel's depth first, then the widget's.</summary>
    internal int raycastDepth
    {
        get
        {
            var p = panel;
            return p != null ? mDepth + p.depth * 1000 : mDepth;
        }
    }

    public void SetDimensions(int w, int h)
    {
        mWidth = Mathf.Max(w, 2);
        mHeight = Mathf.Max(h, 2);
        if (mAspectSource == AspectRatioSource.Free) mAspectRatio = mWidth / (float)mHeight;
        else ApplyAspect();
        if (autoResizeBoxCollider) ResizeCollider();
    }

    private void ApplyAspect()
    {
        if (mAspectRatio <= 0f) return;
        if (mAspectSource == AspectRatioSource.BasedOnWidth) mHeight = Mathf.Max(Mathf.RoundToInt(mWidth / mAspectRatio), 2);
        else if (mAspectSource == AspectRatioSource.BasedOnHeight) mWidth = Mathf.Max(Mathf.RoundToInt(mHeight * mAspectRatio), 2);
        else return;
        if (autoResizeBoxCollider) ResizeCollider();
    }

    /// <summary>The corners in the widget's own space: bottom-left, top-left, top-right, bottom-right.</summary>
    internal Vector3[] localCorners
    {
        get
        {
            var offset = NGUIMath.GetPivotOffset(mPivot);
            float x0 = -offset.x * mWidth, y0 = -offset.y * mHeight;
            float x1 = x0 + mWidth, y1 = y0 + mHeight;
            return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
        }
    }

    internal Vector3[] worldCorners { get { return localCorners.Select(c => transform.TransformPoint(c)).ToArray(); } }

    /// <summary>Fits a BoxCollider or BoxCollider2D on this object to the widget's rectangle.</summary>
    public void ResizeCollider()
    {
        if (!NGUITools.GetActive(this)) return;
        var corners = localCorners;
        var center = Vector3.Lerp(corners[0], corners[2], 0.5f);
        var size = corners[2] - corners[0];
        var box = GetComponent<BoxCollider>();
        if (box != null)
        {
            box.center = center;
            box.size = size;
            return;
        }
        var box2D = GetComponent<BoxCollider2D>();
        if (box2D != null)
        {
            box2D.offset = center;
            box2D.size = size;
        }
    }

    /// <summary>Snaps the position to whole pixels and the scale to one, as NGUI does.</summary>
    public virtual void MakePixelPerfect()
    {
        var t = transform;
        var pos = t.localPosition;
        t.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
        var scale = t.localScale;
        t.localScale = new Vector3(Mathf.Sign(scale.x), Mathf.Sign(scale.y), 1f);
    }
}

public class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
    [SerializeField] private UIAtlas mAtlas;
    [SerializeField] private string mSpriteName = "";

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? ""; } }

    /// <summary>The texture of the atlas in use (after its replacement).</summary>
    public override Texture mainTexture { get { return UIAtlas.Resolve(mAtlas)?.texture; } }

    /// <summary>Takes the sprite's size from its atlas; a sprite the atlas does not hold keeps its size.</summary>
    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        var atlas = UIAtlas.Resolve(mAtlas);
        if (atlas == null || !atlas.sprites.TryGetValue(mSpriteName, out var size)) return;
        int x = size.x + (size.x & 1), y = size.y + (size.y & 1);
        SetDimensions(x, y);
    }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] private Texture mTexture;

    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UILabel : UIWidget
{
    [SerializeField] private string mText = "";

    public string text { get { return mText; } set { mText = value ?? ""; } }
}

/// <summary>
/// A panel: its depth orders the widgets under it; a clip region (baseClipRegion: centre x, y and
/// size z, w, in the panel's space, moved by clipOffset) limits what shows and what a touch can
/// reach. Without one, the panel spans the UI camera's view.
/// </summary>
public class UIPanel : UIRect
{
    [SerializeField] private int mDepth;
    [SerializeField] private float mAlpha = 1f;

    public Vector4 baseClipRegion;

    /// <summary>How far scrolling has moved the clip region.</summary>
    internal Vector2 clipOffset;

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public override float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    public float width { get { return finalClipRegion.z; } }

    internal bool clipped { get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; } }

    /// <summary>The visible area in the panel's space: centre x, y and size z, w.</summary>
    internal Vector4 finalClipRegion
    {
        get
        {
            if (clipped) return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
            var cam = UICamera.CameraFor(gameObject);
            if (cam == null) return new Vector4(0f, 0f, Screen.width, Screen.height);
            var min = transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(0f, 0f, cam.nearClipPlane)));
            var max = transform.InverseTransformPoint(cam.ViewportToWorldPoint(new Vector3(1f, 1f, cam.nearClipPlane)));
            return new Vector4((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
        }
    }

    /// <summary>The visible area's corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    internal Vector3[] worldCorners
    {
        get
        {
            var cr = finalClipRegion;
            float x0 = cr.x - cr.z * 0.5f, y0 = cr.y - cr.w * 0.5f, x1 = x0 + cr.z, y1 = y0 + cr.w;
            var t = transform;
            return new[] { t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f), t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f) };
        }
    }

    /// <summary>Whether a world point falls inside the clip region (always, for a panel that does not clip).</summary>
    internal bool IsVisible(Vector3 worldPoint)
    {
        if (!clipped) return true;
        var cr = finalClipRegion;
        var p = transform.InverseTransformPoint(worldPoint);
        return Mathf.Abs(p.x - cr.x) <= cr.z * 0.5f && Mathf.Abs(p.y - cr.y) <= cr.w * 0.5f;
    }

    /// <summary>The offset that brings a box (in the panel's space) inside the visible area.</summary>
    internal Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        var cr = finalClipRegion;
        float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
        return NGUIMath.ConstrainRect(min, max, new Vector2(cr.x - hx, cr.y - hy), new Vector2(cr.x + hx, cr.y + hy));
    }

    /// <summary>Moves the target so that its widgets lie within the panel: at once, or by a spring.</summary>
    public bool ConstrainTargetToBounds(Transform target, bool immediate)
    {
        var bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
        var offset = CalculateConstrainOffset(bounds.min, bounds.max);
        if (offset.sqrMagnitude <= 0f) return false;
        if (immediate)
        {
            target.localPosition += offset;
            var sp = target.GetComponent<SpringPosition>();
            if (sp != null) sp.enabled = false;
        }
        else
        {
            var sp = SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
            sp.ignoreTimeScale = true;
        }
        return true;
    }
}

/// <summary>The top of an NGUI hierarchy: scales itself so that one unit is one screen pixel while the
/// screen's height spans two world units (an orthographic UI camera of size 1 shows it whole).</summary>
public class UIRoot : MonoBehaviour
{
    private const int MinimumHeight = 320;
    private const int MaximumHeight = 1536;

    private void Awake() { UpdateScale(); }

    private void Update() { UpdateScale(); }

    private void UpdateScale()
    {
        if (Screen.height <= 0) return;
        float s = 2f / Mathf.Clamp(Screen.height, MinimumHeight, MaximumHeight);
        var scale = new Vector3(s, s, s);
        if (transform.localScale != scale) transform.localScale = scale;
    }
}

/// <summary>An atlas: its texture and the sizes of the sprites it holds (StandIn.Ngui.Atlas builds one).
/// A replacement redirects every sprite that uses this atlas to another one.</summary>
public class UIAtlas : MonoBehaviour
{
    [SerializeField] private UIAtlas mReplacement;
    [SerializeField] internal Texture mTexture;
    internal readonly Dictionary<string, (int x, int y)> sprites = new Dictionary<string, (int x, int y)>();

    public UIAtlas replacement
    {
        get { return mReplacement; }
        set
        {
            for (var rep = value; rep != null; rep = rep.mReplacement)
                if (rep == this) { Debug.LogError("UIAtlas " + name + ": that replacement leads back to this atlas; not set."); return; }
            mReplacement = value;
        }
    }

    public Texture texture { get { return Resolve(this) == this ? mTexture : Resolve(this).texture; } }

    internal static UIAtlas Resolve(UIAtlas atlas)
    {
        while (atlas != null && atlas.mReplacement != null) atlas = atlas.mReplacement;
        return atlas;
    }
}

/// <summary>A batch of widgets drawn together; its render queue follows the panels' and widgets' depths.</summary>
public class UIDrawCall
{
    internal const int StartingRenderQueue = 3000;

    public int renderQueue { get; internal set; }
}
