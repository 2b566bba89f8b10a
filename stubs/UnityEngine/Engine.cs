// Stand-in for the Unity engine's player loop: the registry of live objects, the messages sent
// to MonoBehaviours (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable,
// OnDestroy), coroutines, Invoke, deferred Destroy and the simulated clock. The host drives it
// through StandIn.Host; nothing here waits on the wall clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>An engine component that advances itself each frame (audio, animation, webcam).</summary>
    internal interface IFrameComponent
    {
        void Tick();
    }

    internal static class Engine
    {
        private static readonly List<IFrameComponent> _ticking = new List<IFrameComponent>();
        private static readonly List<GameObject> _gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> _destroyQueue = new List<Object>();
        private static readonly List<Component> _deferred = new List<Component>();
        private static readonly List<Invocation> _invokes = new List<Invocation>();
        private static int _deferDepth;

        internal static bool BuildingAssets;

        internal const float FrameLength = 1f / 30f;
        internal static float TimeScale = 1f;
        internal static float Time;
        internal static float DeltaTime;
        internal static float UnscaledTime;
        internal static float UnscaledDeltaTime;
        internal static int FrameCount;

        /// <summary>Stand-ins that run on the frame loop (UniRx, tweens, physics) hook in here.</summary>
        internal static event Action BeforeUpdate;
        internal static event Action AfterUpdate;
        internal static event Action Physics;

        /// <summary>Called by StandIn.Host.Reset so that stand-ins drop their static state.</summary>
        internal static event Action Resetting;

        internal static IEnumerable<GameObject> GameObjects { get { return _gameObjects.Where(g => !g.destroyed).ToList(); } }

        internal static IEnumerable<MonoBehaviour> Behaviours { get { return _behaviours.Where(b => !b.destroyed).ToList(); } }

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) _gameObjects.Add(go);
        }

        internal static void Register(Component c)
        {
            if (c.gameObject.isAsset) return;
            if (c is MonoBehaviour mb) _behaviours.Add(mb);
            if (c is IFrameComponent f) _ticking.Add(f);
        }

        /// <summary>Holds back Awake and OnEnable while a scene or a clone is put together, then sends them.</summary>
        internal static void Deferred(Action build)
        {
            _deferDepth++;
            try { build(); }
            finally
            {
                _deferDepth--;
                if (_deferDepth == 0)
                {
                    var pending = _deferred.ToList();
                    _deferred.Clear();
                    foreach (var c in pending) AwakeAndEnable(c);
                }
            }
        }

        /// <summary>Sends Awake and OnEnable to the components of an object that became active.</summary>
        internal static void Activate(GameObject root)
        {
            foreach (var go in root.transform.Subtree(false).ToList())
                foreach (var c in go.components.ToList())
                    Activate(go, c);
        }

        internal static void Activate(GameObject go, Component c)
        {
            if (!(c is MonoBehaviour) || !go.activeInHierarchy) return;
            if (_deferDepth > 0) _deferred.Add(c);
            else AwakeAndEnable(c);
        }

        private static void AwakeAndEnable(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Messages.Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enabledState && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.enabledState = true;
                Messages.Send(mb, "OnEnable");
            }
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (var go in root.transform.Subtree(true).ToList())
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        Disable(mb);
                    }
        }

        private static void Disable(MonoBehaviour mb)
        {
            if (!mb.enabledState) return;
            mb.enabledState = false;
            Messages.Send(mb, "OnDisable");
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || !mb.awoken || mb.destroyed) return;
            if (mb.enabled && mb.gameObject.activeInHierarchy && !mb.enabledState)
            {
                mb.enabledState = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb.enabled) Disable(mb);
        }

        internal static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (!_destroyQueue.Contains(obj)) _destroyQueue.Add(obj);
        }

        internal static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) Debug.LogError("Destroy: the Transform of " + t.name + " stays; only its GameObject can be destroyed.");
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        private static void DestroyGameObject(GameObject root)
        {
            var subtree = root.transform.Subtree(true).ToList();
            foreach (var go in subtree)
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb)
                    {
                        mb.StopAllCoroutines();
                        Disable(mb);
                    }
            foreach (var go in subtree)
                foreach (var c in go.components.ToList())
                    if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                        Messages.Send(mb, "OnDestroy");
            var parent = root.transform.parentInternal;
            if (parent != null) parent.children.Remove(root.transform);
            foreach (var go in subtree)
            {
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                Disable(mb);
                if (mb.awoken) Messages.Send(mb, "OnDestroy");
            }
            c.gameObject?.components.Remove(c);
            c.destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float delay)
        {
            _invokes.Add(new Invocation { Target = target, Method = method, Due = Time + delay });
        }

        internal static void Schedule(float delay, Action action)
        {
            _invokes.Add(new Invocation { Action = action, Due = Time + delay });
        }

        /// <summary>One frame of the player loop.</summary>
        internal static void Step(float dt)
        {
            FrameCount++;
            UnscaledDeltaTime = dt;
            // Any dt passes straight through to the scaled step here; Unity also caps the frame's
            // step at Time.maximumDeltaTime, a third of a second by default.
            DeltaTime = dt * TimeScale;
            UnscaledTime += dt;
            Time += DeltaTime;

            UnityEngine.Physics.Init();
            SceneManager.ProcessPending();
            Input.BeginFrame();

            // FixedUpdate and physics run once per frame here whenever scaled time moves; Unity
            // runs them once for each Time.fixedDeltaTime step that fits in the elapsed time, so
            // zero, one or several times a frame.
            if (DeltaTime > 0f)
            {
                foreach (var mb in Behaviours) if (mb.isActiveAndEnabled && mb.awoken) Messages.Send(mb, "FixedUpdate");
                Run(Physics);
                Coroutine.Resume(Coroutine.Wait.FixedUpdate);
            }

            foreach (var mb in Behaviours)
            {
                if (mb.started || mb.destroyed || !mb.enabledState) continue;
                mb.started = true;
                var routine = Messages.Send(mb, "Start") as System.Collections.IEnumerator;
                if (routine != null) mb.StartCoroutine(routine);
            }

            Run(BeforeUpdate);
            foreach (var mb in Behaviours) if (mb.started && mb.enabledState && !mb.destroyed) Messages.Send(mb, "Update");
            Coroutine.Resume(Coroutine.Wait.Update);
            foreach (var f in _ticking.ToList())
                if (!((Object)f).destroyed) Run(f.Tick);
            RunInvokes();
            Run(AfterUpdate);
            foreach (var mb in Behaviours) if (mb.started && mb.enabledState && !mb.destroyed) Messages.Send(mb, "LateUpdate");
            Coroutine.Resume(Coroutine.Wait.EndOfFrame);
            FlushDestroyQueue();
        }

        internal static void FlushDestroyQueue()
        {
            while (_destroyQueue.Count > 0)
            {
                var pending = _destroyQueue.ToList();
                _destroyQueue.Clear();
                foreach (var obj in pending) DestroyImmediate(obj);
            }
            _gameObjects.RemoveAll(g => g.destroyed);
            _behaviours.RemoveAll(b => b.destroyed);
            _ticking.RemoveAll(f => ((Object)f).destroyed);
        }

        private static void Run(Action hook)
        {
            if (hook == null) return;
            foreach (Action a in hook.GetInvocationList())
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        private static void RunInvokes()
        {
            foreach (var invoke in _invokes.Where(i => i.Due <= Time).OrderBy(i => i.Due).ToList())
            {
                if (!_invokes.Contains(invoke)) continue;
                _invokes.Remove(invoke);
                if (invoke.Action != null)
                {
                    Run(invoke.Action);
                    continue;
                }
                if (invoke.Target == null) continue;
                if (Messages.Has(invoke.Target, invoke.Method)) Messages.Send(invoke.Target, invoke.Method);
                else Debug.LogError("Invoke: " + invoke.Target.GetType().Name + " has no method " + invoke.Method + ".");
            }
        }

        /// <summary>Sends a message to every live MonoBehaviour on an active object.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (var mb in Behaviours)
                if (mb.awoken && mb.gameObject.activeInHierarchy) Messages.Send(mb, message, args);
        }

        /// <summary>Forgets every object and every stand-in's state; the clock starts again.</summary>
        internal static void Reset()
        {
            foreach (var go in _gameObjects.ToList())
                if (!go.destroyed && go.transform.parentInternal == null)
                {
                    try { DestroyGameObject(go); }
                    catch (Exception e) { Console.WriteLine(e); }
                }
            _gameObjects.Clear();
            _behaviours.Clear();
            _ticking.Clear();
            _destroyQueue.Clear();
            _deferred.Clear();
            _invokes.Clear();
            _deferDepth = 0;
            BuildingAssets = false;
            Coroutine.Clear();
            Time = DeltaTime = UnscaledTime = UnscaledDeltaTime = 0f;
            FrameCount = 0;
            TimeScale = 1f;
            Resetting?.Invoke();
        }

        private class Invocation
        {
            public MonoBehaviour Target;
            public string Method;
            public Action Action;
            public float Due;
        }
    }

    /// <summary>Finds and calls a message method by name on a MonoBehaviour, private ones included.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Find(Type type, string name)
        {
            if (_cache.TryGetValue((type, name), out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(flags).Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod)
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) break;
            }
            _cache[(type, name)] = found;
            return found;
        }

        internal static bool Has(MonoBehaviour target, string name) { return Find(target.GetType(), name) != null; }

        internal static object Send(MonoBehaviour target, string name, params object[] args)
        {
            var method = Find(target.GetType(), name);
            if (method == null) return null;
            var parameters = method.GetParameters();
            var callArgs = parameters.Length == 0 ? null : new[] { args != null && args.Length > 0 ? args[0] : DefaultOf(parameters[0].ParameterType) };
            try
            {
                return method.Invoke(target, callArgs);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        private static object DefaultOf(Type t) { return t.IsValueType ? Activator.CreateInstance(t) : null; }
    }
}
