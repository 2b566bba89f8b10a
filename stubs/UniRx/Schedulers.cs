// Stand-in for UniRx's schedulers. MainThread runs queued work in the engine's frame loop on
// scaled time (paused while Time.timeScale is 0); MainThreadIgnoreTimeScale on unscaled time.
// Frame work (NextFrame, DelayFrame) waits for frames of that loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using UnityEngine;
using RxScheduler = System.Reactive.Concurrency.IScheduler;

namespace UniRx
{
    /// <summary>What the scripts hand to Observable.Start; the engine schedulers behind it are Rx.NET schedulers.</summary>
    public interface IScheduler
    {
    }

    public static class Scheduler
    {
        public static readonly IScheduler MainThread = new EngineScheduler(false);

        public static readonly IScheduler MainThreadIgnoreTimeScale = new EngineScheduler(true);

        internal static RxScheduler Rx(this IScheduler scheduler) { return (RxScheduler)scheduler; }

        internal static RxScheduler Time { get { return (RxScheduler)MainThread; } }

        static Scheduler()
        {
            Engine.AfterUpdate += () =>
            {
                ((EngineScheduler)MainThread).Run();
                ((EngineScheduler)MainThreadIgnoreTimeScale).Run();
                Frames.Run();
            };
            Engine.Resetting += () =>
            {
                ((EngineScheduler)MainThread).Clear();
                ((EngineScheduler)MainThreadIgnoreTimeScale).Clear();
                Frames.Clear();
            };
        }
    }

    internal sealed class EngineScheduler : IScheduler, RxScheduler
    {
        private static readonly DateTimeOffset Epoch = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private readonly bool _unscaled;
        private readonly List<Item> _queue = new List<Item>();
        private long _sequence;

        internal EngineScheduler(bool unscaled) { _unscaled = unscaled; }

        private double Clock { get { return _unscaled ? Engine.UnscaledTime : Engine.Time; } }

        /// <summary>
        /// Now is engine seconds counted from a fixed epoch, not the wall clock that UniRx's
        /// main-thread scheduler reports, so absolute due times given to Schedule are read on the
        /// engine clock.
        /// </summary>
        public DateTimeOffset Now { get { return Epoch + TimeSpan.FromSeconds(Clock); } }

        public IDisposable Schedule<TState>(TState state, Func<RxScheduler, TState, IDisposable> action)
        {
            return Enqueue(Clock, state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<RxScheduler, TState, IDisposable> action)
        {
            return Enqueue(Clock + Math.Max(0.0, dueTime.TotalSeconds), state, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<RxScheduler, TState, IDisposable> action)
        {
            return Enqueue((dueTime - Epoch).TotalSeconds, state, action);
        }

        private IDisposable Enqueue<TState>(double due, TState state, Func<RxScheduler, TState, IDisposable> action)
        {
            var inner = new SingleAssignmentDisposable();
            var item = Enqueue(due, () => inner.Disposable = action(this, state));
            return new System.Reactive.Disposables.CompositeDisposable(item, inner);
        }

        private IDisposable Enqueue(double due, Action action)
        {
            var item = new Item { Due = due, Sequence = _sequence++, Action = action };
            _queue.Add(item);
            return System.Reactive.Disposables.Disposable.Create(() => _queue.Remove(item));
        }

        /// <summary>Runs the work that is due, including work that becomes due while it runs.</summary>
        internal void Run()
        {
            for (int guard = 0; guard < 100000; guard++)
            {
                var now = Clock;
                Item next = null;
                foreach (var item in _queue)
                    if (item.Due <= now + 1e-6 && (next == null || item.Due < next.Due || (item.Due == next.Due && item.Sequence < next.Sequence)))
                        next = item;
                if (next == null) return;
                _queue.Remove(next);
                try { next.Action(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        internal void Clear() { _queue.Clear(); }

        private class Item
        {
            public double Due;
            public long Sequence;
            public Action Action;
        }
    }

    /// <summary>Work that waits for a number of frames of the engine loop.</summary>
    internal static class Frames
    {
        private static readonly List<(int frame, Action action)> _queue = new List<(int, Action)>();

        static Frames()
        {
            // The hooks into the frame loop are set up with the schedulers.
            GC.KeepAlive(Scheduler.MainThread);
        }

        internal static IDisposable After(int frames, Action action)
        {
            var entry = (Engine.FrameCount + frames, action);
            _queue.Add(entry);
            return System.Reactive.Disposables.Disposable.Create(() => _queue.Remove(entry));
        }

        internal static void Run()
        {
            while (true)
            {
                int index = _queue.FindIndex(e => e.frame <= Engine.FrameCount);
                if (index < 0) return;
                var action = _queue[index].action;
                _queue.RemoveAt(index);
                try { action(); }
                catch (Exception e) { UnityEngine.Debug.LogException(e); }
            }
        }

        internal static void Clear() { _queue.Clear(); }
    }
}
