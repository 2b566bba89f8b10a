// Stand-in for the engine's physics as the scripts use it: colliders with world bounds (box,
// capsule; 2-D box, polygon), raycasts against those bounds, 2-D point overlaps,
// and OnTriggerEnter when a trigger starts to overlap another collider. No forces or motion.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [NonSerialized] private bool _enabled = true;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public bool isTrigger { get; set; }

        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }

        internal virtual Vector3 LocalSize { get { return Vector3.one; } }

        /// <summary>The world-space box around the collider.</summary>
        public Bounds bounds { get { return WorldBox(transform, LocalCenter, LocalSize); } }

        /// <summary>The world-space box around a box given in the transform's local space.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            var half = size * 0.5f;
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
            return b;
        }

        internal bool Live { get { return _enabled && !destroyed && gameObject.activeInHierarchy; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter { get { return center; } }

        internal override Vector3 LocalSize { get { return size; } }
    }

    /// <summary>The default capsule: radius 0.5 and height 2, upright.</summary>
    public class CapsuleCollider : Collider
    {
        internal override Vector3 LocalSize { get { return new Vector3(1f, 2f, 1f); } }
    }

    public class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        public bool isTrigger { get; set; }

        internal virtual Vector2 LocalSize { get { return Vector2.one; } }

        /// <summary>The world-space box around the collider (flat in Z).</summary>
        public Bounds bounds { get { return Collider.WorldBox(transform, offset, LocalSize); } }

        public bool OverlapPoint(Vector2 point)
        {
            var b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Vector2 LocalSize { get { return size; } }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        internal override Vector2 LocalSize
        {
            get
            {
                if (points == null || points.Length == 0) return Vector2.zero;
                // The polygon is tested as a box around the offset that reaches its farthest point
                // on each axis, not by its real outline as in Unity.
                return new Vector2(points.Max(p => Mathf.Abs(p.x)) * 2f, points.Max(p => Mathf.Abs(p.y)) * 2f);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public bool isKinematic { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public float distance { get; set; }

        public Collider collider { get; set; }

        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public struct LayerMask
    {
        public static int NameToLayer(string layerName) { return Array.IndexOf(StandIn.Host.LayerNames, layerName); }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Engine.Physics += SendTriggerEnters;
            Engine.Resetting += _touching.Clear;
        }

        internal static void Init() { }

        internal static IEnumerable<Collider> Colliders
        {
            get { return Engine.GameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Live); }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }

        /// <summary>The nearest collider whose world box the ray meets within the distance, on the layers in the mask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (var c in Colliders)
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // Rays are tested against the axis-aligned world box, so rotated boxes and
                // capsules are hit on that box rather than on their true shape as in Unity.
                if (!c.bounds.IntersectRay(ray, out float distance) || distance > maxDistance) continue;
                if (found && distance >= hitInfo.distance) continue;
                found = true;
                hitInfo = new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) };
            }
            return found;
        }

        /// <summary>
        /// No layer mask is applied, unlike Unity, whose RaycastAll(ray) skips the Ignore Raycast
        /// layer. Hits are sorted nearest first, while Unity's order is undefined.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders)
                if (c.bounds.IntersectRay(ray, out float distance))
                    hits.Add(new RaycastHit { collider = c, distance = distance, point = ray.GetPoint(distance) });
            return hits.OrderBy(h => h.distance).ToArray();
        }

        /// <summary>Each physics step: OnTriggerEnter to both objects when a trigger begins to overlap a collider.</summary>
        private static void SendTriggerEnters()
        {
            var all = Colliders.ToList();
            var triggers = all.Where(c => c.isTrigger).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in triggers)
            {
                var tb = trigger.bounds;
                foreach (var other in all)
                {
                    if (other == trigger || other.gameObject == trigger.gameObject) continue;
                    var pair = trigger.GetInstanceID() < other.GetInstanceID() || !other.isTrigger ? (trigger, other) : (other, trigger);
                    if (now.Contains(pair) || !tb.Intersects(other.bounds)) continue;
                    now.Add(pair);
                    if (_touching.Contains(pair)) continue;
                    // Unity needs a Rigidbody on one of the two colliders to send this, but no
                    // Rigidbody is needed here. No OnTriggerStay or OnTriggerExit is ever sent.
                    Send(pair.Item1.gameObject, "OnTriggerEnter", pair.Item2);
                    Send(pair.Item2.gameObject, "OnTriggerEnter", pair.Item1);
                }
            }
            _touching.Clear();
            _touching.UnionWith(now);
        }

        private static void Send(GameObject target, string message, Collider other)
        {
            if (target == null) return;
            foreach (var mb in target.GetComponents<MonoBehaviour>())
                if (mb.isActiveAndEnabled) Messages.Send(mb, message, other);
        }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return Engine.GameObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider2D>())
                .Where(c => c.enabled && c.OverlapPoint(point)).ToArray();
        }
    }
}
