// Stand-in for Object.Instantiate: clones a hierarchy with its components' serialized fields, as
// the engine's serializer would: public and [SerializeField] fields of the game's scripts, every
// field of the stand-ins' own components. References to objects inside the copied hierarchy
// point at the copies; serializable plain classes, arrays and lists are copied; other references
// (assets, outside objects) are shared. Awake and OnEnable reach the copy once it is whole.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly StubAssembly = typeof(Cloner).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original)
        {
            switch (original)
            {
                case GameObject go:
                    return CloneHierarchy(go);
                case Component c:
                    var copy = CloneHierarchy(c.gameObject);
                    int index = c.gameObject.components.IndexOf(c);
                    return copy.components[index];
                default:
                    // Here any other object gets every field copied as is, with arrays and lists
                    // shared; Unity copies such objects through its serializer.
                    var clone = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                    foreach (var f in AllFields(original.GetType())) f.SetValue(clone, f.GetValue(original));
                    clone.name = original.name + "(Clone)";
                    return clone;
            }
        }

        private static GameObject CloneHierarchy(GameObject original)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = null;
            Engine.Deferred(() =>
            {
                bool assets = Engine.BuildingAssets;
                Engine.BuildingAssets = false;
                try
                {
                    root = CopyObjects(original, null, map);
                    root.name = original.name + "(Clone)";
                    foreach (var pair in map.ToList())
                        if (pair.Key is Component source && !(source is Transform)) CopyFields(source, (Component)pair.Value, map);
                    Engine.Activate(root);
                }
                finally
                {
                    Engine.BuildingAssets = assets;
                }
            });
            return root;
        }

        private static GameObject CopyObjects(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name);
            copy._activeSelf = source._activeSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            if (source.transform is RectTransform)
                copy.AddComponent<RectTransform>();
            var st = source.transform;
            var ct = copy.transform;
            if (parent != null)
            {
                ct.parentInternal = parent;
                parent.children.Add(ct);
            }
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            if (st is RectTransform sr && ct is RectTransform cr)
            {
                cr.anchorMin = sr.anchorMin;
                cr.anchorMax = sr.anchorMax;
                cr.pivot = sr.pivot;
                cr.sizeDelta = sr.sizeDelta;
                cr.localPosition = sr.localPosition;
            }
            map[st] = ct;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.Attach(copy);
                copy.components.Add(cc);
                Engine.Register(cc);
                map[c] = cc;
                if (c is Behaviour b) ((Behaviour)cc).enabled = b.enabled;
            }
            foreach (var child in st.children) CopyObjects(child.gameObject, ct, map);
            return copy;
        }

        private static readonly object Skip = new object();

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                var value = CopyValue(f.GetValue(source), map, 0);
                if (value != Skip) f.SetValue(target, value);
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case string _:
                    return value;
                case Delegate _:
                    return Skip;
            }
            var type = value.GetType();
            // Past ten levels the value is shared with the original, not copied; Unity's
            // serializer stops at its depth limit instead.
            if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
            if (type.IsArray)
            {
                var array = (Array)value;
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Kept(CopyValue(array.GetValue(i), map, depth + 1)), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(Kept(CopyValue(item, map, depth + 1)));
                return list;
            }
            if (type.IsValueType) return value;
            if (!type.IsSerializable && type.Assembly != StubAssembly) return Skip;
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) ctor.Invoke(clone, null);
            foreach (var f in SerializedFields(type))
            {
                var copy = CopyValue(f.GetValue(value), map, depth + 1);
                if (copy != Skip) f.SetValue(clone, copy);
            }
            return clone;
        }

        private static object Kept(object copy) { return copy == Skip ? null : copy; }

        /// <summary>The fields the engine would serialize on this type.</summary>
        private static FieldInfo[] SerializedFields(Type type)
        {
            if (_fields.TryGetValue(type, out var found)) return found;
            found = AllFields(type).Where(f =>
                    !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                    && (f.DeclaringType.Assembly == StubAssembly || f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                .ToArray();
            _fields[type] = found;
            return found;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(flags))
                    yield return f;
        }
    }
}
