// Stand-in for NGUI's helpers: NGUITools (destroying, finding in parents, activity), NGUIMath
// (widget bounds, springs, pivots), NGUIText (stripping colour and style tags) and RealTime (the
// unscaled clock).
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUITools
{
    /// <summary>Destroys at the end of the frame, taking a game object out of its parent at once.</summary>
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        var go = obj as GameObject ?? (obj as Transform)?.gameObject;
        if (go != null)
        {
            go.transform.parent = null;
            Object.Destroy(go);
        }
        else Object.Destroy(obj);
    }

    public static void DestroyChildren(this Transform t)
    {
        while (t.childCount != 0)
        {
            var child = t.GetChild(0);
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>The first component of this type on the object or up its parents, active or not.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : FindInParents<T>(go.transform);
    }

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (var t = trans; t != null; t = t.parent)
        {
            var comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    public static bool GetActive(Behaviour mb) { return mb && mb.enabled && mb.gameObject.activeInHierarchy; }

    /// <summary>Widgets find their panel whenever they need it, so a new parent needs no refresh here.</summary>
    public static void MarkParentAsChanged(GameObject go) { }
}

public static class NGUIMath
{
    /// <summary>
    /// The box around the enabled widgets under content (itself included, inactive objects left
    /// out), from their size, pivot and place, in relativeTo's space. A clipped panel below
    /// content counts as its clip region.
    /// </summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        return CalculateRelativeWidgetBounds(relativeTo, content, false);
    }

    internal static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content, bool considerInactive)
    {
        if (content == null || relativeTo == null) return new Bounds(Vector3.zero, Vector3.zero);
        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        bool isSet = false;
        Collect(relativeTo, content, considerInactive, true, ref min, ref max, ref isSet);
        if (!isSet) return new Bounds(Vector3.zero, Vector3.zero);
        var b = new Bounds(min, Vector3.zero);
        b.Encapsulate(max);
        return b;
    }

    private static void Collect(Transform relativeTo, Transform content, bool considerInactive, bool isRoot, ref Vector3 min, ref Vector3 max, ref bool isSet)
    {
        if (!considerInactive && !content.gameObject.activeInHierarchy) return;
        var panel = isRoot ? null : content.GetComponent<UIPanel>();
        if (panel != null && !panel.enabled) return;
        Vector3[] corners = null;
        if (panel != null && panel.clipped) corners = panel.worldCorners;
        else
        {
            var w = content.GetComponent<UIWidget>();
            if (w != null && w.enabled) corners = w.worldCorners;
        }
        if (corners != null)
        {
            foreach (var corner in corners)
            {
                var v = relativeTo.InverseTransformPoint(corner);
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            isSet = true;
        }
        if (panel != null && panel.clipped) return;
        for (int i = 0; i < content.childCount; i++)
            Collect(relativeTo, content.GetChild(i), considerInactive, false, ref min, ref max, ref isSet);
    }

    /// <summary>How far a spring of this strength closes the gap in the time given (NGUI's millisecond steps).</summary>
    internal static float SpringLerp(float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        float step = Mathf.Clamp01(0.001f * strength);
        return 1f - Mathf.Pow(1f - step, ms);
    }

    internal static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, SpringLerp(strength, deltaTime));
    }

    /// <summary>Where the pivot sits in the widget: (0, 0) bottom-left to (1, 1) top-right.</summary>
    internal static Vector2 GetPivotOffset(UIWidget.Pivot pv)
    {
        var v = Vector2.zero;
        if (pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Bottom) v.x = 0.5f;
        else if (pv == UIWidget.Pivot.TopRight || pv == UIWidget.Pivot.Right || pv == UIWidget.Pivot.BottomRight) v.x = 1f;
        if (pv == UIWidget.Pivot.Left || pv == UIWidget.Pivot.Center || pv == UIWidget.Pivot.Right) v.y = 0.5f;
        else if (pv == UIWidget.Pivot.TopLeft || pv == UIWidget.Pivot.Top || pv == UIWidget.Pivot.TopRight) v.y = 1f;
        return v;
    }

    /// <summary>The offset that moves a rectangle inside an area (or, if larger, over it).</summary>
    internal static Vector2 ConstrainRect(Vector2 minRect, Vector2 maxRect, Vector2 minArea, Vector2 maxArea)
    {
        var offset = Vector2.zero;
        float contentX = maxRect.x - minRect.x, contentY = maxRect.y - minRect.y;
        float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
        if (contentX > areaX)
        {
            float diff = contentX - areaX;
            minArea.x -= diff;
            maxArea.x += diff;
        }
        if (contentY > areaY)
        {
            float diff = contentY - areaY;
            minArea.y -= diff;
            maxArea.y += diff;
        }
        if (minRect.x < minArea.x) offset.x += minArea.x - minRect.x;
        if (maxRect.x > maxArea.x) offset.x -= maxRect.x - maxArea.x;
        if (minRect.y < minArea.y) offset.y += minArea.y - minRect.y;
        if (maxRect.y > maxArea.y) offset.y -= maxRect.y - maxArea.y;
        return offset;
    }
}

public static class NGUIText
{
    // [-], [b] [i] [u] [s] [c] [sub] [sup] and their closing tags, [url=...] [/url], and colours
    // [RRGGBB], [RRGGBBAA] and alpha [AA].
    private static readonly Regex Symbol = new Regex(@"\[(?:-|/?(?:b|i|u|s|c|sub|sup)|/url|url=[^\]]*|[0-9a-fA-F]{8}|[0-9a-fA-F]{6}|[0-9a-fA-F]{2})\]");

    /// <summary>The text without NGUI's colour and style tags.</summary>
    public static string StripSymbols(string text)
    {
        return text == null ? null : Symbol.Replace(text, "");
    }
}

/// <summary>The clock that time scale does not slow: NGUI's springs and tweens that ignore it run on this.</summary>
public static class RealTime
{
    public static float time { get { return Time.unscaledTime; } }

    public static float deltaTime { get { return Time.unscaledDeltaTime; } }
}
