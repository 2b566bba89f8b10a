// Stand-in for DOTween's tween core (DG.Tweening.Tween, Tweener, Sequence, TweenerCore and the
// tween manager): every playing tween advances once per frame, after the scripts' Update, on
// scaled time or (SetUpdate(true)) unscaled time, starting the frame after it was made. It waits
// its delay, eases, loops (Restart or Yoyo), fires its callbacks and is dropped when it completes
// (unless SetAutoKill(false)), when killed, when its target is destroyed, or when the host resets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal float delay;
        internal float elapsedDelay;
        internal bool isIndependentUpdate;
        internal bool autoKill = true;
        internal bool active = true;
        internal bool isPlaying = true;
        internal bool isBackwards;
        internal bool isComplete;
        internal bool playedOnce;
        internal bool startupDone;
        internal bool isSequenced;
        internal float sequencedPosition;
        /// <summary>Position on the whole timeline, every loop included (delay excluded).</summary>
        internal float elapsed;
        internal readonly int createdFrame = Engine.FrameCount;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;
        internal TweenCallback<int> onWaypointChange;

        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * loops; } }

        /// <summary>Settings that DOTween refuses once the tween has started or was nested.</summary>
        internal bool Locked { get { return startupDone || isSequenced; } }

        /// <summary>Takes the start values; runs on the first update (or on Complete, if that comes first).</summary>
        internal abstract void Startup();

        /// <summary>Shows the tween at <see cref="elapsed"/>, coming from <paramref name="previous"/>.</summary>
        internal abstract void Render(float previous, bool update);

        /// <summary>
        /// Moves the tween to a point of its timeline, shows it there and fires its callbacks.
        /// <paramref name="update"/> is false for a jump (Complete), which does not fire OnStart.
        /// A tween whose target was destroyed is dropped quietly.
        /// </summary>
        internal void Goto(float to, bool update)
        {
            if (target is UnityEngine.Object unityObject && unityObject == null)
            {
                active = false;
                return;
            }
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (update && !playedOnce)
            {
                playedOnce = true;
                Fire(onStart);
                if (!active) return;
            }
            float previous = elapsed;
            elapsed = Mathf.Clamp(to, 0f, FullDuration);
            bool wasComplete = isComplete;
            isComplete = loops >= 0 && elapsed >= FullDuration;
            if (isPlaying) isPlaying = isBackwards ? elapsed > 0f : !isComplete;
            Render(previous, update);
            Fire(onUpdate);
            if (isComplete && !wasComplete) Fire(onComplete);
        }

        /// <summary>The loop a timeline point falls in and the position inside it; a loop's end belongs to it.</summary>
        internal int Cycle(float at, out float position)
        {
            if (duration <= 0f)
            {
                position = 0f;
                return Math.Max(loops, 1) - 1;
            }
            int cycle = (int)(at / duration);
            position = at - cycle * duration;
            if (cycle > 0 && position <= 0f)
            {
                cycle--;
                position = duration;
            }
            if (loops > 0 && cycle >= loops)
            {
                cycle = loops - 1;
                position = duration;
            }
            return cycle;
        }

        /// <summary>Position inside one pass: a Yoyo tween runs its odd loops backwards.</summary>
        internal float Pass(int cycle, float position)
        {
            return loopType == LoopType.Yoyo && cycle % 2 == 1 ? duration - position : position;
        }

        /// <summary>Callback errors are logged and the tween goes on, as in DOTween's safe mode.</summary>
        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>A tween of one value: <c>startup</c> takes the start value, <c>apply</c> sets the value for a pass position in 0..1.</summary>
    public class Tweener : Tween
    {
        internal Func<float> startup;
        internal Action<float> apply;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool isSpeedBased;

        internal Tweener() { }

        internal override void Startup()
        {
            // startup returns the distance to cover; speed-based tweens hold units per second in duration.
            float distance = startup();
            if (isSpeedBased) duration = duration > 0f ? distance / duration : 0f;
        }

        internal override void Render(float previous, bool update)
        {
            int cycle = Cycle(elapsed, out float position);
            apply(duration > 0f ? Pass(cycle, position) / duration : 1f);
        }

        /// <summary>The eased progress for a pass position in 0..1; the ends map to exactly 0 and 1.</summary>
        internal float Eased(float t)
        {
            if (easeCurve != null)
            {
                var keys = easeCurve.keys;
                return easeCurve.Evaluate(t * (keys.Length > 0 ? keys[keys.Length - 1].time : 0f));
            }
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1f);
                case Ease.InBounce: return 1f - BounceOut(1f - t);
                case Ease.OutBounce: return BounceOut(t);
                default: return -t * (t - 2f);
            }
        }

        private static float BounceOut(float t)
        {
            if (t < 1f / 2.75f) return 7.5625f * t * t;
            if (t < 2f / 2.75f) return 7.5625f * (t -= 1.5f / 2.75f) * t + 0.75f;
            if (t < 2.5f / 2.75f) return 7.5625f * (t -= 2.25f / 2.75f) * t + 0.9375f;
            return 7.5625f * (t -= 2.625f / 2.75f) * t + 0.984375f;
        }
    }

    /// <summary>
    /// Tweens placed on one timeline (Append, Join, AppendInterval) and played by it: the nested
    /// tweens leave the manager, take their start values when first reached and follow the
    /// sequence's clock, loops and callbacks.
    /// </summary>
    public sealed class Sequence : Tween
    {
        private List<Tween> _children = new List<Tween>();
        internal float lastInsert;

        internal Sequence() { }

        internal void Insert(Tween t, float at)
        {
            TweenManager.Remove(t);
            t.isSequenced = true;
            at += t.delay;
            t.delay = 0f;
            if (t.loops < 0) t.loops = 1;
            t.autoKill = false;
            if (t is Tweener tweener) tweener.isSpeedBased = false;
            t.sequencedPosition = at;
            lastInsert = at;
            duration = Math.Max(duration, at + t.FullDuration);
            _children.Add(t);
        }

        internal override void Startup()
        {
            _children = _children.OrderBy(c => c.sequencedPosition).ToList();
        }

        internal override void Render(float previous, bool update)
        {
            int from = Cycle(previous, out float p0);
            int to = Cycle(elapsed, out float p1);
            while (from < to)
            {
                Move(Pass(from, p0), Pass(from, duration), update);
                if (loopType == LoopType.Restart) Move(duration, 0f, update);
                from++;
                p0 = 0f;
            }
            while (from > to)
            {
                Move(Pass(from, p0), Pass(from, 0f), update);
                if (loopType == LoopType.Restart) Move(0f, duration, update);
                from--;
                p0 = duration;
            }
            Move(Pass(from, p0), Pass(to, p1), update);
        }

        /// <summary>Moves the nested tweens that the span from..to touches, in timeline order (reverse order going back).</summary>
        private void Move(float from, float to, bool update)
        {
            if (to >= from)
            {
                foreach (var c in _children.ToList())
                    if (c.active && c.sequencedPosition <= to && c.sequencedPosition + c.FullDuration >= from)
                        c.Goto(to - c.sequencedPosition, update);
                return;
            }
            foreach (var c in Enumerable.Reverse(_children).ToList())
                if (c.active && c.startupDone && c.sequencedPosition <= from && c.sequencedPosition + c.FullDuration >= to)
                    c.Goto(to - c.sequencedPosition, update);
        }
    }

    /// <summary>The list of running top-level tweens and the per-frame update.</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> _tweens = new List<Tween>();

        static TweenManager()
        {
            Engine.AfterUpdate += Update;
            Engine.Resetting += _tweens.Clear;
        }

        /// <summary>The live top-level tweens (nested ones belong to their sequence).</summary>
        internal static List<Tween> Tweens { get { return _tweens.Where(t => t.active && !t.isSequenced).ToList(); } }

        internal static T Add<T>(T t) where T : Tween
        {
            _tweens.Add(t);
            return t;
        }

        internal static void Remove(Tween t) { _tweens.Remove(t); }

        private static void Update()
        {
            foreach (var t in _tweens.ToList())
            {
                if (!t.active || !t.isPlaying || t.isSequenced || t.createdFrame == Engine.FrameCount) continue;
                float dt = t.isIndependentUpdate ? Engine.UnscaledDeltaTime : Engine.DeltaTime;
                if (dt <= 0f) continue;
                try
                {
                    if (t.elapsedDelay < t.delay)
                    {
                        t.elapsedDelay += dt;
                        if (t.elapsedDelay < t.delay) continue;
                        dt = t.elapsedDelay - t.delay;
                    }
                    t.Goto(t.elapsed + (t.isBackwards ? -dt : dt), true);
                    if (t.isComplete && t.autoKill) t.active = false;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.active = false;
                }
            }
            _tweens.RemoveAll(t => !t.active);
        }

        /// <summary>Sends a tween to its end (firing OnComplete once); no effect on infinite loops or a completed tween.</summary>
        internal static void Complete(Tween t)
        {
            if (t.loops < 0 || t.isComplete) return;
            t.Goto(float.PositiveInfinity, false);
            t.isPlaying = false;
            if (t.autoKill) t.active = false;
        }

        internal static void Kill(Tween t, bool complete)
        {
            if (!t.active || t.isSequenced) return;
            if (complete) Complete(t);
            t.active = false;
        }

        /// <summary>A tween from the getter's value (taken at startup) to <paramref name="endValue"/>, which it ends on exactly.</summary>
        internal static Tweener To<T>(object target, Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, float> distance)
        {
            var tweener = new Tweener { target = target, duration = duration };
            T start = default(T);
            tweener.startup = () =>
            {
                start = getter();
                return distance(start, endValue);
            };
            tweener.apply = t =>
            {
                float e = tweener.Eased(t);
                setter(e == 1f ? endValue : lerp(start, endValue, e));
            };
            return Add(tweener);
        }

        internal static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        internal static Vector2 Lerp(Vector2 a, Vector2 b, float t) { return a + (b - a) * t; }

        internal static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        internal static Color Lerp(Color a, Color b, float t) { return a + (b - a) * t; }

        internal static float Distance(float a, float b) { return Math.Abs(b - a); }

        internal static float Distance(Vector2 a, Vector2 b) { return (b - a).magnitude; }

        internal static float Distance(Vector3 a, Vector3 b) { return (b - a).magnitude; }

        internal static float Distance(Color a, Color b)
        {
            var d = b - a;
            return Mathf.Sqrt(d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a);
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>The type DOPath returns (DOTween's generic tweener); it plays like any Tweener.</summary>
    public sealed class TweenerCore<T1, T2, TPlugOptions> : Tweener
    {
        internal TweenerCore() { }
    }
}
