// The host's side of the event system: delivers pointer and drag events to the uGUI handler
// interfaces (IPointerDownHandler, IPointerClickHandler, IBeginDragHandler, ...) of the object
// the host names, or of the first of its parents that handles them, as the EventSystem would.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace StandIn
{
    public static class Pointer
    {
        /// <summary>Press and release on the object: down, up and click.</summary>
        public static void Click(GameObject target) { Click(target, ScreenPosition(target)); }

        public static void Click(GameObject target, Vector2 position)
        {
            var data = NewData(target, position);
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        /// <summary>Drags the object from one screen point to another over some frames, then drops it on what is under the end point.</summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to, int frames = 5, GameObject dropOn = null)
        {
            var data = NewData(target, from);
            data.pointerDrag = target;
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            data.dragging = true;
            Send<IBeginDragHandler>(target, h => h.OnBeginDrag(data));
            var last = from;
            for (int i = 1; i <= frames; i++)
            {
                Host.Step();
                var next = Vector2.Lerp(from, to, (float)i / frames);
                data.delta = next - last;
                data.position = next;
                last = next;
                Send<IDragHandler>(target, h => h.OnDrag(data));
            }
            if (dropOn != null) Send<IDropHandler>(dropOn, h => h.OnDrop(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            data.dragging = false;
            Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
        }

        private static PointerEventData NewData(GameObject target, Vector2 position)
        {
            var raycaster = target.GetComponentInParent<BaseRaycaster>();
            return new PointerEventData(EventSystem.current)
            {
                position = position,
                pressPosition = position,
                pointerPress = target,
                pointerPressRaycast = new RaycastResult { gameObject = target, module = raycaster, screenPosition = position },
                pointerCurrentRaycast = new RaycastResult { gameObject = target, module = raycaster, screenPosition = position }
            };
        }

        /// <summary>Where the object is on the screen, through the camera of its canvas (or the main camera).</summary>
        public static Vector2 ScreenPosition(GameObject target)
        {
            var canvas = target.GetComponentInParent<Canvas>();
            var cam = canvas != null ? canvas.EventCamera : Camera.main;
            return cam == null ? (Vector2)target.transform.position : (Vector2)cam.WorldToScreenPoint(target.transform.position);
        }

        private static void Send<T>(GameObject target, Action<T> call) where T : class, IEventSystemHandler
        {
            for (var t = target.transform; t != null; t = t.parent)
            {
                var handlers = t.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList();
                if (handlers.Count == 0) continue;
                foreach (var h in handlers)
                {
                    try { call(h); }
                    catch (Exception e) { UnityEngine.Debug.LogException(e); }
                }
                return;
            }
        }
    }
}
