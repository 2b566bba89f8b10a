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
        public static void Click(GameObject target)
        {
            var data = new PointerEventData(EventSystem.current) { position = ScreenPosition(target) };
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        /// <summary>Drags the object from one screen point to another over five frames, then lets go.</summary>
        public static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            const int frames = 5;
            var data = new PointerEventData(EventSystem.current) { position = from, pointerDrag = target };
            Send<IPointerDownHandler>(target, h => h.OnPointerDown(data));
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
            Send<IPointerUpHandler>(target, h => h.OnPointerUp(data));
            Send<IEndDragHandler>(target, h => h.OnEndDrag(data));
        }

        /// <summary>Where the object is on the screen: a canvas is in screen pixels; else through the main camera.</summary>
        public static Vector2 ScreenPosition(GameObject target)
        {
            var cam = Camera.main;
            if (target.GetComponentInParent<Canvas>() != null || cam == null) return target.transform.position;
            return cam.WorldToScreenPoint(target.transform.position);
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
