// Stand-in for NGUI's UICamera: the event system of the UI. Each frame, before the scripts'
// Update, it takes the simulated touches (or the left mouse button) and finds the object under
// each through the UI cameras (3-D colliders by ray, 2-D colliders by point, the deepest widget
// winning, clipped panels hiding what lies outside them). It sends NGUI's messages by name to
// that object: OnPress(bool), OnDragStart(), OnDrag(Vector2 delta), OnDragEnd(), OnClick() and
// OnDrop(GameObject). StandIn.Ngui drives a pointer of its own through the same steps.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    /// <summary>One pointer (a finger, the mouse or the host's) and what it is doing.</summary>
    internal sealed class MouseOrTouch
    {
        internal Vector2 pos;
        internal Vector2 delta;
        internal Vector2 totalDelta;
        internal GameObject pressed;
        internal GameObject dragged;
        internal GameObject current;
        internal GameObject last;
        internal Camera camera;
        internal bool dragStarted;
        internal bool clickable;
        internal float dragThreshold;
        internal float clickThreshold;
    }

    // NGUI's defaults, in pixels.
    private const float MouseDragThreshold = 4f;
    private const float MouseClickThreshold = 10f;
    private const float TouchDragThreshold = 40f;
    private const float TouchClickThreshold = 40f;

    private static readonly List<UICamera> _list = new List<UICamera>();
    private static readonly Dictionary<int, MouseOrTouch> _touches = new Dictionary<int, MouseOrTouch>();
    private static MouseOrTouch _mouse = NewMouse();
    private static MouseOrTouch _host = NewMouse();
    private static Vector2 _lastMouse;

    /// <summary>The screen position of the last press, move or release.</summary>
    public static Vector2 lastEventPosition;

    /// <summary>The world point under the pointer at the last event.</summary>
    public static Vector3 lastWorldPosition;

    /// <summary>The pointer whose event is being delivered, while it is.</summary>
    internal static MouseOrTouch currentTouch;

    /// <summary>The object under the pointer at the last event.</summary>
    internal static GameObject hoveredObject;

    static UICamera()
    {
        Engine.BeforeUpdate += ProcessInput;
        Engine.Resetting += () =>
        {
            _list.Clear();
            _touches.Clear();
            _mouse = NewMouse();
            _host = NewMouse();
            _lastMouse = Vector2.zero;
            lastEventPosition = Vector2.zero;
            lastWorldPosition = Vector3.zero;
            currentTouch = null;
            hoveredObject = null;
        };
    }

    private static MouseOrTouch NewMouse()
    {
        return new MouseOrTouch { dragThreshold = MouseDragThreshold, clickThreshold = MouseClickThreshold };
    }

    /// <summary>The camera of the UI: the deepest enabled camera with a UICamera.</summary>
    public static Camera mainCamera { get { return Cameras().FirstOrDefault(); } }

    public static bool IsPressed(GameObject go)
    {
        if (go == null) return false;
        return _mouse.pressed == go || _host.pressed == go || _touches.Values.Any(t => t.pressed == go);
    }

    private void OnEnable()
    {
        if (!_list.Contains(this)) _list.Add(this);
    }

    private void OnDisable() { _list.Remove(this); }

    private static IEnumerable<Camera> Cameras()
    {
        return _list.Where(u => u != null && u.isActiveAndEnabled).Select(u => u.GetComponent<Camera>())
            .Where(c => c != null && c.enabled);
    }

    /// <summary>The camera that shows this object: a UI camera, a camera above it, or the main one.</summary>
    internal static Camera CameraFor(GameObject go)
    {
        var cam = Cameras().FirstOrDefault();
        return cam ?? NGUITools.FindInParents<Camera>(go) ?? mainCamera ?? Camera.main;
    }

    /// <summary>The object a pointer at this screen position touches, through the UI cameras (or the one given when there are none).</summary>
    private static GameObject Raycast(Vector2 pos, Camera fallback) { return Raycast(pos, fallback, out _); }

    private static GameObject Raycast(Vector2 pos, Camera fallback, out Camera hitCamera)
    {
        var cameras = Cameras().ToList();
        if (cameras.Count == 0 && fallback != null) cameras.Add(fallback);
        foreach (var cam in cameras)
        {
            var vp = cam.ScreenToViewportPoint(pos);
            if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;
            var ray = cam.ScreenPointToRay(pos);
            var hits = new List<(GameObject go, Vector3 point, float distance)>();
            foreach (var hit in Physics.RaycastAll(ray))
                hits.Add((hit.collider.gameObject, hit.point, hit.distance));
            var flat = OnPlane(ray);
            foreach (var c in Physics2D.OverlapPointAll(flat))
                hits.Add((c.gameObject, flat, Vector3.Distance(ray.origin, flat)));
            var best = hits.Where(h => VisibleInPanels(h.go, h.point))
                .OrderByDescending(h => RaycastDepth(h.go)).ThenBy(h => h.distance).FirstOrDefault();
            if (best.go != null)
            {
                hitCamera = cam;
                lastWorldPosition = best.point;
                return best.go;
            }
        }
        var first = hitCamera = cameras.FirstOrDefault();
        if (first != null) lastWorldPosition = OnPlane(first.ScreenPointToRay(pos));
        return null;
    }

    /// <summary>Where a ray meets the plane z = 0, where NGUI's 2-D colliders lie.</summary>
    private static Vector3 OnPlane(Ray ray)
    {
        if (Mathf.Abs(ray.direction.z) < 1E-06f) return ray.origin;
        return ray.GetPoint(-ray.origin.z / ray.direction.z);
    }

    private static bool VisibleInPanels(GameObject go, Vector3 point)
    {
        for (var t = go.transform; t != null; t = t.parent)
        {
            var panel = t.GetComponent<UIPanel>();
            if (panel != null && !panel.IsVisible(point)) return false;
        }
        return true;
    }

    /// <summary>The object's widget depth (or the least of the widgets under it) with its panel's.</summary>
    private static int RaycastDepth(GameObject go)
    {
        var w = go.GetComponent<UIWidget>();
        if (w != null) return w.raycastDepth;
        var depths = go.GetComponentsInChildren<UIWidget>().Where(x => x.enabled).Select(x => x.raycastDepth).ToList();
        return depths.Count == 0 ? 0 : depths.Min();
    }

    /// <summary>Each frame: the touches if there are any, else the left mouse button.</summary>
    private static void ProcessInput()
    {
        if (!Cameras().Any()) return;
        if (Input.touchCount > 0)
        {
            foreach (var touch in Input.touches)
            {
                bool known = _touches.TryGetValue(touch.fingerId, out var t);
                if (touch.phase == TouchPhase.Began)
                {
                    t = new MouseOrTouch { dragThreshold = TouchDragThreshold, clickThreshold = TouchClickThreshold };
                    _touches[touch.fingerId] = t;
                    Press(t, touch.position, null, null);
                }
                else if (!known) continue;
                else if (touch.phase == TouchPhase.Moved) Move(t, touch.position);
                else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    if (touch.position != t.pos) Move(t, touch.position);
                    Release(t, null);
                    _touches.Remove(touch.fingerId);
                }
            }
            return;
        }
        Vector2 pos = Input.mousePosition;
        bool moved = pos != _lastMouse;
        _lastMouse = pos;
        if (moved) lastEventPosition = pos;
        if (Input.GetMouseButtonDown(0)) Press(_mouse, pos, null, null);
        else if (moved && _mouse.pressed != null) Move(_mouse, pos);
        if (Input.GetMouseButtonUp(0) && _mouse.pressed != null) Release(_mouse, null);
    }

    /// <summary>A press: on the object given, or on the one under the pointer.</summary>
    private static void Press(MouseOrTouch t, Vector2 pos, GameObject target, Camera cam)
    {
        t.pos = pos;
        t.delta = t.totalDelta = Vector2.zero;
        lastEventPosition = pos;
        t.camera = cam ?? mainCamera;
        if (target != null) lastWorldPosition = target.transform.position;
        else
        {
            target = Raycast(pos, t.camera, out var hitCamera);
            t.camera = hitCamera ?? t.camera;
        }
        t.current = target;
        t.pressed = t.dragged = t.last = t.current;
        t.dragStarted = false;
        t.clickable = true;
        Deliver(t, () => Notify(t.pressed, "OnPress", true));
    }

    /// <summary>A move while pressed: starts the drag once it left the object or passed the threshold, then drags.</summary>
    private static void Move(MouseOrTouch t, Vector2 pos)
    {
        t.delta = pos - t.pos;
        t.pos = pos;
        lastEventPosition = pos;
        t.current = Raycast(pos, t.camera);
        if (t.pressed == null || (t.delta == Vector2.zero && t.current == t.last)) return;
        t.totalDelta += t.delta;
        float mag = t.totalDelta.sqrMagnitude;
        bool justStarted = false;
        if (!t.dragStarted && (t.last != t.current || mag > t.dragThreshold * t.dragThreshold))
        {
            t.dragStarted = justStarted = true;
            t.delta = t.totalDelta;
        }
        if (!t.dragStarted) return;
        Deliver(t, () =>
        {
            if (justStarted) Notify(t.dragged, "OnDragStart", null);
            Notify(t.dragged, "OnDrag", t.delta);
        });
        t.last = t.current;
        if (mag > t.clickThreshold * t.clickThreshold) t.clickable = false;
    }

    /// <summary>A release over the object given, or over the one under the pointer: the drag ends, the
    /// press ends, then a click (still on the pressed object) or a drop (elsewhere, after a drag).</summary>
    private static void Release(MouseOrTouch t, GameObject over)
    {
        if (ReferenceEquals(t.pressed, null)) return;
        t.current = over ?? Raycast(t.pos, t.camera);
        Deliver(t, () =>
        {
            if (t.dragStarted) Notify(t.dragged, "OnDragEnd", null);
            Notify(t.pressed, "OnPress", false);
            if (t.dragged == t.current || (t.clickable && t.totalDelta.sqrMagnitude < t.dragThreshold * t.dragThreshold))
            {
                if (t.clickable && t.pressed == t.current) Notify(t.pressed, "OnClick", null);
            }
            else if (t.dragStarted) Notify(t.current, "OnDrop", t.dragged);
        });
        t.dragStarted = false;
        t.pressed = t.dragged = null;
    }

    private static void Deliver(MouseOrTouch t, System.Action send)
    {
        var before = currentTouch;
        currentTouch = t;
        hoveredObject = t.current;
        try
        {
            send();
        }
        finally
        {
            currentTouch = before;
        }
    }

    /// <summary>Sends a message by name to every script on an active object that has it, as SendMessage
    /// does; a method whose parameter does not take the argument is reported and skipped.</summary>
    private static void Notify(GameObject go, string message, object arg)
    {
        if (go == null || !go.activeInHierarchy) return;
        foreach (var mb in go.GetComponents<MonoBehaviour>())
        {
            if (mb == null) continue;
            var method = Messages.Find(mb.GetType(), message);
            if (method == null) continue;
            var parameters = method.GetParameters();
            if (parameters.Length == 1 && arg != null && !parameters[0].ParameterType.IsInstanceOfType(arg))
            {
                Debug.LogError(mb.GetType().Name + "." + message + " does not take a " + arg.GetType().Name + ": not sent.");
                continue;
            }
            Messages.Send(mb, message, arg);
        }
    }

    // The host's pointer (StandIn.Ngui).
    internal static Vector2 HostPosition { get { return _host.pos; } }

    internal static void HostPress(GameObject go)
    {
        var cam = CameraFor(go);
        Vector2 pos = cam != null ? (Vector2)cam.WorldToScreenPoint(go.transform.position) : Vector2.zero;
        Press(_host, pos, go, cam);
    }

    internal static void HostMove(Vector2 pos) { Move(_host, pos); }

    internal static void HostRelease(GameObject over) { Release(_host, over); }
}
