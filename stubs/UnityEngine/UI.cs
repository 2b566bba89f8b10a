// Stand-in for the engine's uGUI (UnityEngine.UI): canvases, graphics (Image, RawImage, Text),
// selectables (Button, Slider, InputField), layout helpers, and the GraphicRaycaster that finds
// the graphics under a screen point from their rect transforms. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// The camera is ignored and the point is never rejected, unlike Unity, which casts a ray from
    /// the point through the camera onto the rect's plane and returns false when it misses.
    /// </summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;

        public bool blocksRaycasts { get; set; } = true;
    }

    /// <summary>No canvas here is given a camera, so every canvas is in screen pixels and the camera
    /// the scripts pass is always null.</summary>
    public static class RectTransformUtility
    {
        /// <summary>The screen point on the rect's plane, in world space.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world);
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, null, out var local);
            return rect.rect.Contains(local);
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual Material material { get; set; }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (!group.blocksRaycasts) return false;
                foreach (var filter in t.GetComponents<ICanvasRaycastFilter>())
                    if (filter is Behaviour b && !b.isActiveAndEnabled) continue;
                    else if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
            }
            return true;
        }
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }

        public void SetNativeSize()
        {
            if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height);
        }
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Selectable : UIBehaviour, IPointerUpHandler
    {
        public virtual void OnPointerUp(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>
        /// Any pointer button clicks here, and interactable is not checked, unlike Unity's Button,
        /// which only presses on the left button and only while interactable.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled) onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
    }

    public class InputField : Selectable
    {
        private string _text = "";

        public Color selectionColor { get; set; } = new Color(0.65882355f, 0.807843149f, 1f, 0.7529412f);

        public string text { get { return _text; } set { _text = value ?? ""; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode
        {
            None,
            WidthControlsHeight,
            HeightControlsWidth,
            FitInParent,
            EnvelopeParent
        }

        private AspectMode _aspectMode;
        private float _aspectRatio = 1f;

        public AspectMode aspectMode { get { return _aspectMode; } set { _aspectMode = value; Fit(); } }

        public float aspectRatio { get { return _aspectRatio; } set { _aspectRatio = value; Fit(); } }

        protected override void OnEnable() { Fit(); }

        /// <summary>Sizes the rect to the ratio, as the layout system would.</summary>
        private void Fit()
        {
            var rt = transform as RectTransform;
            if (rt == null || _aspectRatio <= 0f) return;
            var size = rt.rect.size;
            switch (_aspectMode)
            {
                case AspectMode.WidthControlsHeight:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.x / _aspectRatio);
                    break;
                case AspectMode.HeightControlsWidth:
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.y * _aspectRatio);
                    break;
                case AspectMode.FitInParent:
                case AspectMode.EnvelopeParent:
                    var parent = rt.parent as RectTransform;
                    if (parent == null) return;
                    var p = parent.rect.size;
                    bool byWidth = (p.x / p.y > _aspectRatio) == (_aspectMode == AspectMode.EnvelopeParent);
                    var fitted = byWidth ? new Vector2(p.x, p.x / _aspectRatio) : new Vector2(p.y * _aspectRatio, p.y);
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.anchoredPosition = Vector2.zero;
                    rt.sizeDelta = fitted - p;
                    break;
            }
        }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        /// <summary>The graphics of this canvas under the pointer, topmost (last drawn) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (!g.isActiveAndEnabled) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position)) continue;
                if (!g.Raycast(eventData.position, null)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this });
            }
        }
    }
}
