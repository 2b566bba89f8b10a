// Stand-in for DOTween's Transform shortcuts (DG.Tweening.ShortcutExtensions) and its path
// plugin: move, rotate, scale, punch, shake and a linear DOPath on the Transform they are called
// on (the Transform is the tween's target), and DOKill on any component.
using System;
using System.Linq;
using UnityEngine;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.To(target, () => target.position, x => target.position = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        /// <summary>Tweens only y; x and z stay free for others to change.</summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            return TweenManager.To(target, () => target.position.y, y =>
            {
                var p = target.position;
                p.y = y;
                target.position = p;
            }, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.To(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return TweenManager.To(target, () => target.localPosition.y, y =>
            {
                var p = target.localPosition;
                p.y = y;
                target.localPosition = p;
            }, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, false, endValue, duration, mode);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Rotate(target, true, endValue, duration, mode);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            return TweenManager.To(target, () => target.rotation, x => target.rotation = x, endValue, duration, Quaternion.SlerpUnclamped, Quaternion.Angle);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return TweenManager.To(target, () => target.localScale, x => target.localScale = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Bounces the scale towards punch and back, a little less each time, ending on the start scale.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            int count = Math.Max((int)(vibrato * duration), 2);
            float strength = punch.magnitude;
            float decay = strength / count;
            var offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                if (i == 0) offsets[i] = punch;
                else if (i % 2 != 0) offsets[i] = -ClampMagnitude(punch, strength * Mathf.Clamp01(elasticity));
                else offsets[i] = ClampMagnitude(punch, strength);
                strength -= decay;
            }
            return Segments(target, duration, offsets, true);
        }

        /// <summary>Shakes the scale in random directions (randomness in degrees), fading out if asked, ending on the start scale.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool fadeOut = true)
        {
            int count = Math.Max((int)(vibrato * duration), 2);
            float decay = strength / count;
            float angle = UnityEngine.Random.Range(0f, 360f);
            var offsets = new Vector3[count];
            for (int i = 0; i < count - 1; i++)
            {
                if (i > 0) angle = angle - 180f + UnityEngine.Random.Range(-randomness, randomness);
                var turn = Quaternion.AngleAxis(UnityEngine.Random.Range(-randomness, randomness), Vector3.up);
                offsets[i] = turn * new Vector3(strength * Mathf.Cos(angle * Mathf.Deg2Rad), strength * Mathf.Sin(angle * Mathf.Deg2Rad), 0f);
                if (fadeOut) strength -= decay;
            }
            return Segments(target, duration, offsets, fadeOut);
        }

        /// <summary>
        /// Moves the position through the waypoints at even speed, starting from where the target
        /// is (added as waypoint 0 unless it already stands on the first one).
        /// </summary>
        public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration,
            PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
        {
            var tweener = new TweenerCore<Vector3, Path, PathOptions> { target = target, duration = duration };
            var track = new Path(path);
            int waypoint = -1;
            tweener.startup = () => track.Start(target.position);
            tweener.apply = t =>
            {
                float e = tweener.Eased(t);
                target.position = track.Point(e);
                int reached = track.Waypoint(e);
                while (waypoint != reached)
                {
                    waypoint += reached > waypoint ? 1 : -1;
                    int index = waypoint;
                    Tween.Fire(() => tweener.onWaypointChange?.Invoke(index));
                }
            };
            return TweenManager.Add(tweener);
        }

        /// <summary>Kills the tweens whose target is this component (for a Transform: its shortcut tweens).</summary>
        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }

        private static Tweener Rotate(Transform target, bool local, Vector3 endValue, float duration, RotateMode mode)
        {
            var tweener = new Tweener { target = target, duration = duration };
            Vector3 start = default(Vector3), change = default(Vector3);
            tweener.startup = () =>
            {
                start = (local ? target.localRotation : target.rotation).eulerAngles;
                change = endValue - start;
                if (mode == RotateMode.Fast) change = new Vector3(Shortest(change.x), Shortest(change.y), Shortest(change.z));
                return change.magnitude;
            };
            tweener.apply = t =>
            {
                float e = tweener.Eased(t);
                var rotation = Quaternion.Euler(e == 1f ? endValue : start + change * e);
                if (local) target.localRotation = rotation;
                else target.rotation = rotation;
            };
            return TweenManager.Add(tweener);
        }

        private static float Shortest(float degrees)
        {
            degrees %= 360f;
            return degrees > 180f ? degrees - 360f : degrees < -180f ? degrees + 360f : degrees;
        }

        /// <summary>
        /// Scale offsets from the start scale, visited one after another, the last one zero; each
        /// step is eased on its own. Steps get longer towards the end when lengthen is set.
        /// </summary>
        private static Tweener Segments(Transform target, float duration, Vector3[] offsets, bool lengthen)
        {
            int count = offsets.Length;
            var lengths = Enumerable.Range(1, count).Select(i => lengthen ? (float)i : 1f).ToArray();
            float sum = lengths.Sum();
            for (int i = 0; i < count; i++) lengths[i] *= duration / sum;
            var tweener = new Tweener { target = target, duration = duration };
            Vector3 start = default(Vector3);
            tweener.startup = () =>
            {
                start = target.localScale;
                return 0f;
            };
            tweener.apply = t =>
            {
                float at = t * duration, from = 0f;
                int i = 0;
                while (i < count - 1 && at > from + lengths[i]) from += lengths[i++];
                var previous = i == 0 ? Vector3.zero : offsets[i - 1];
                float e = tweener.Eased(lengths[i] > 0f ? (at - from) / lengths[i] : 1f);
                target.localScale = start + (previous + (offsets[i] - previous) * e);
            };
            return TweenManager.Add(tweener);
        }

        private static Vector3 ClampMagnitude(Vector3 v, float max)
        {
            return v.sqrMagnitude > max * max ? v.normalized * max : v;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>DOPath's plugin options; the linear, full-3D path needs none.</summary>
    public struct PathOptions
    {
    }
}

namespace DG.Tweening.Plugins.Core.PathCore
{
    /// <summary>A DOPath route: straight segments between the waypoints, walked at even speed.</summary>
    public class Path
    {
        private readonly Vector3[] _given;
        private Vector3[] _points;
        /// <summary>Distance along the route from the first point to each point.</summary>
        private float[] _at;

        internal Path(Vector3[] waypoints) { _given = waypoints ?? new Vector3[0]; }

        /// <summary>Lays the route from the target's position; returns its length.</summary>
        internal float Start(Vector3 from)
        {
            _points = _given.Length > 0 && _given[0] == from ? _given.ToArray() : new[] { from }.Concat(_given).ToArray();
            _at = new float[_points.Length];
            for (int i = 1; i < _points.Length; i++) _at[i] = _at[i - 1] + Vector3.Distance(_points[i - 1], _points[i]);
            return _at[_at.Length - 1];
        }

        internal Vector3 Point(float progress)
        {
            int last = _points.Length - 1;
            if (progress >= 1f || last == 0) return _points[last];
            float distance = _at[last] * progress;
            int i = 0;
            while (i < last - 1 && _at[i + 1] <= distance) i++;
            float length = _at[i + 1] - _at[i];
            return length > 0f ? Vector3.LerpUnclamped(_points[i], _points[i + 1], (distance - _at[i]) / length) : _points[i + 1];
        }

        /// <summary>The last waypoint reached at this progress.</summary>
        internal int Waypoint(float progress)
        {
            int last = _points.Length - 1;
            if (progress >= 1f) return last;
            float distance = _at[last] * progress;
            int i = 0;
            while (i < last && _at[i + 1] <= distance) i++;
            return i;
        }
    }
}
