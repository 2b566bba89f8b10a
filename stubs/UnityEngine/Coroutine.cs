// Stand-in for the engine's coroutines and yield instructions: a coroutine runs to its first
// yield at once, then resumes in the frame loop when what it yielded is done (null: next frame;
// WaitForSeconds: scaled time; WaitForSecondsRealtime: unscaled time; WaitForEndOfFrame;
// WaitForFixedUpdate; CustomYieldInstruction and WWW: keepWaiting; AsyncOperation: isDone;
// a Coroutine or an IEnumerator: when it ends).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _until;

        public WaitForSecondsRealtime(float time) { _until = Engine.UnscaledTime + time; }

        public override bool keepWaiting { get { return Engine.UnscaledTime < _until; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// This stub offers only isDone, set by Complete; Unity's AsyncOperation also has progress,
        /// priority, allowSceneActivation and a completed event.
        /// </summary>
        public bool isDone { get; private set; }

        internal void Complete() { isDone = true; }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset { get { return loaded; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            Update,
            FixedUpdate,
            EndOfFrame
        }

        private static readonly List<Coroutine> _running = new List<Coroutine>();

        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private readonly IEnumerator _routine;
        private object _waitingOn;
        private float _resumeAt;
        private int _startFrame;
        private Wait _phase;

        internal bool finished;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            owner.coroutines.Add(c);
            _running.Add(c);
            c.Advance();
            return c;
        }

        internal bool Runs(IEnumerator routine) { return _routine == routine || _stack.Contains(routine); }

        internal void Stop()
        {
            finished = true;
            _owner.coroutines.Remove(this);
            _running.Remove(this);
        }

        internal static void Clear() { _running.Clear(); }

        /// <summary>Resumes every coroutine whose wait ends in this phase of the frame.</summary>
        internal static void Resume(Wait phase)
        {
            foreach (var c in _running.ToList())
            {
                if (c.finished || c._phase != phase || !c.Ready()) continue;
                c.Advance();
            }
        }

        private bool Ready()
        {
            if (_owner == null) { Stop(); return false; }
            switch (_waitingOn)
            {
                case null:
                    return Engine.FrameCount > _startFrame;
                case WaitForSeconds _:
                    return Engine.Time >= _resumeAt;
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return true;
                case Coroutine other:
                    return other.finished;
                case AsyncOperation op:
                    return op.isDone;
                case CustomYieldInstruction custom:
                    return !custom.keepWaiting;
                default:
                    return Engine.FrameCount > _startFrame;
            }
        }

        private void Advance()
        {
            while (_stack.Count > 0)
            {
                var top = _stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (!more)
                {
                    _stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingOn = current;
                _startFrame = Engine.FrameCount;
                _phase = current is WaitForEndOfFrame ? Wait.EndOfFrame : current is WaitForFixedUpdate ? Wait.FixedUpdate : Wait.Update;
                if (current is WaitForSeconds wait) _resumeAt = Engine.Time + wait.seconds;
                return;
            }
            Stop();
        }
    }
}
