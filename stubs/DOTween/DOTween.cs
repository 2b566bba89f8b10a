// Stand-in for DOTween's public surface (DG.Tweening): the DOTween static class (Sequence, To,
// Kill, KillAll, IsTweening), the settings and control extensions on tweens, the enums and the
// callback delegates the game's scripts use. Kill and IsTweening match a target by reference.
using UnityEngine;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    /// <summary>The eases the scripts name; tweeners default to OutQuad, as in DOTween.</summary>
    public enum Ease
    {
        Linear,
        InOutSine,
        OutQuad,
        InBounce,
        OutBounce
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public enum RotateMode
    {
        /// <summary>Takes the shortest way to the end angles.</summary>
        Fast,
        /// <summary>Turns through the full difference of the angles, beyond 360 if asked.</summary>
        FastBeyond360
    }

    public enum PathType
    {
        Linear
    }

    public enum PathMode
    {
        Full3D
    }

    public static class DOTween
    {
        public static Sequence Sequence() { return TweenManager.Add(new Sequence()); }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return TweenManager.To(null, getter, setter, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return TweenManager.To(null, getter, setter, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        /// <summary>Kills the top-level tweens whose target is this very object (a GameObject does not match its Transform's tweens).</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int killed = 0;
            foreach (var t in TweenManager.Tweens)
                if (ReferenceEquals(t.target, targetOrId) && t.active)
                {
                    TweenManager.Kill(t, complete);
                    killed++;
                }
            return killed;
        }

        public static int KillAll(bool complete = false)
        {
            var tweens = TweenManager.Tweens;
            foreach (var t in tweens) TweenManager.Kill(t, complete);
            return tweens.Count;
        }

        public static bool IsTweening(object targetOrId)
        {
            return TweenManager.Tweens.Exists(t => ReferenceEquals(t.target, targetOrId));
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween
        {
            if (!t.Locked) t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops) where T : Tween { return t.SetLoops(loops, t.loopType); }

        /// <summary>-1 loops for ever; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t.Locked) return t;
            t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (!t.Locked) t.delay = delay;
            return t;
        }

        /// <summary>The tween's duration becomes units (or degrees) per second.</summary>
        public static T SetSpeedBased<T>(this T t) where T : Tweener
        {
            if (!t.Locked) t.isSpeedBased = true;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tweener
        {
            t.ease = ease;
            t.easeCurve = null;
            return t;
        }

        /// <summary>The curve is read over its own time span; a missing curve leaves the ease as it was.</summary>
        public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tweener
        {
            if (animCurve != null) t.easeCurve = animCurve;
            return t;
        }

        /// <summary>true: the tween runs on unscaled time, so it plays while Time.timeScale is 0. Nested tweens follow their sequence.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        /// <summary>For DOPath: called with the index of each waypoint reached (0 at the start).</summary>
        public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
        {
            t.onWaypointChange = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t) { return Add(s, t, s.duration); }

        /// <summary>Inserts at the start of the last tween or interval appended.</summary>
        public static Sequence Join(this Sequence s, Tween t) { return Add(s, t, s.lastInsert); }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s.Locked) return s;
            s.lastInsert = s.duration;
            s.duration += interval;
            return s;
        }

        private static Sequence Add(Sequence s, Tween t, float at)
        {
            if (!s.Locked && s.active && t != null && t != s && t.active && !t.Locked) s.Insert(t, at);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>complete: first sends the tween to its end and fires OnComplete (once; harmless on a finished tween).</summary>
        public static void Kill(this Tween t, bool complete = false) { TweenManager.Kill(t, complete); }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.isSequenced && !t.isPlaying && (t.isBackwards ? t.elapsed > 0f : !t.isComplete)) t.isPlaying = true;
            return t;
        }

        /// <summary>Plays back towards the start, where the tween stops.</summary>
        public static void PlayBackwards(this Tween t)
        {
            if (!t.active || t.isSequenced || t.elapsed <= 0f) return;
            t.isBackwards = true;
            t.Play();
        }

        public static bool IsPlaying(this Tween t) { return t.active && t.isPlaying; }
    }
}
