// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy with local and world
// position, rotation and scale (translate, rotate, scale; no shear), sibling order and lookup by
// name. Reparenting activates or deactivates the moved objects as the engine does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentInternal;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Vector3 _localPosition;
        [NonSerialized] private Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] private Vector3 _localScale = Vector3.one;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }

        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; } }

        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentInternal == null ? _localPosition : parentInternal.TransformPoint(_localPosition); }
            set { localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentInternal == null ? _localRotation : parentInternal.rotation * _localRotation; }
            set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentInternal == null ? _localScale : Vector3.Scale(parentInternal.lossyScale, _localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Divide(Quaternion.Inverse(rotation) * (point - position), lossyScale);
        }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }

        private static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        /// <summary>Moves along the transform's own axes.</summary>
        public void Translate(float x, float y, float z) { position += TransformDirection(new Vector3(x, y, z)); }

        /// <summary>Turns about the transform's own axes.</summary>
        public void Rotate(float x, float y, float z) { localRotation = _localRotation * Quaternion.Euler(x, y, z); }

        /// <summary>Turns about an axis given in the transform's own space.</summary>
        public void Rotate(Vector3 axis, float angle) { localRotation = _localRotation * Quaternion.AngleAxis(angle, axis); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var direction = worldPosition - position;
            if (direction != Vector3.zero) rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                var t = this;
                while (t.parentInternal != null) t = t.parentInternal;
                return t;
            }
        }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentInternal) return;
            // The engine refuses a parent inside the transform's own hierarchy and leaves it as it is.
            for (var t = newParent; t != null; t = t.parentInternal)
                if (t == this) return;
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = go.activeInHierarchy;
            if (parentInternal != null)
            {
                parentInternal.children.Remove(this);
                if (newParent == null) go.sceneHandle = parentInternal.root.gameObject.sceneHandle;
            }
            parentInternal = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            }
            bool isActive = go.activeInHierarchy;
            if (!wasActive && isActive) Engine.Activate(go);
            else if (wasActive && !isActive) Engine.Deactivate(go);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.parentInternal)
                if (t == parent) return true;
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, which reorders root objects
            // within their scene.
            if (parentInternal == null) return;
            var siblings = parentInternal.children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>Finds a child by name, or by a path of names separated by '/'.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (var part in name.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.go.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }

        /// <summary>This object and its descendants, depth first; inactive ones only if asked.</summary>
        internal IEnumerable<GameObject> Subtree(bool includeInactive)
        {
            if (!includeInactive && !ActiveSelfChain()) yield break;
            var stack = new Stack<Transform>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.go == null || t.destroyed) continue;
                if (!includeInactive && !t.go._activeSelf) continue;
                yield return t.go;
                for (int i = t.children.Count - 1; i >= 0; i--) stack.Push(t.children[i]);
            }
        }

        private bool ActiveSelfChain()
        {
            for (var t = this; t != null; t = t.parentInternal)
                if (!t.go._activeSelf) return false;
            return true;
        }

        /// <summary>Swaps a plain Transform for a RectTransform, keeping its place and children.</summary>
        internal static Transform Replace(Transform old, Transform replacement)
        {
            var owner = old.go;
            replacement.Attach(owner);
            replacement._localPosition = old._localPosition;
            replacement._localRotation = old._localRotation;
            replacement._localScale = old._localScale;
            replacement.parentInternal = old.parentInternal;
            if (old.parentInternal != null)
                old.parentInternal.children[old.parentInternal.children.IndexOf(old)] = replacement;
            foreach (var child in old.children)
            {
                child.parentInternal = replacement;
                replacement.children.Add(child);
            }
            owner.components[owner.components.IndexOf(old)] = replacement;
            old.destroyed = true;
            Engine.Register(replacement);
            return replacement;
        }
    }

    public class RectTransform : Transform
    {
        [NonSerialized] private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 _sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchorMin { get { return _anchorMin; } set { var p = anchoredPosition; _anchorMin = value; anchoredPosition = p; } }

        public Vector2 anchorMax { get { return _anchorMax; } set { var p = anchoredPosition; _anchorMax = value; anchoredPosition = p; } }

        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }

        public Vector2 sizeDelta { get { return _sizeDelta; } set { _sizeDelta = value; } }

        private Rect ParentRect { get { return parentInternal is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        /// <summary>The pivot's offset from the point the anchors name in the parent's rect.</summary>
        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorReference(); }
            set
            {
                var reference = AnchorReference();
                localPosition = new Vector3(reference.x + value.x, reference.y + value.y, localPosition.z);
            }
        }

        private Vector2 AnchorReference()
        {
            var p = ParentRect;
            var anchor = new Vector2(Mathf.LerpUnclamped(_anchorMin.x, _anchorMax.x, _pivot.x), Mathf.LerpUnclamped(_anchorMin.y, _anchorMax.y, _pivot.y));
            return p.position + Vector2.Scale(p.size, anchor);
        }

        public Rect rect
        {
            get
            {
                var p = ParentRect;
                var size = Vector2.Scale(p.size, _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            var parentSize = ParentRect.size;
            int i = (int)axis;
            var delta = _sizeDelta;
            delta[i] = size - parentSize[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = delta;
        }
    }
}
