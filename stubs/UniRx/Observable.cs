// Stand-in for UniRx's Observable: the factories and operators the scripts call, each handed on
// to Rx.NET. Time operators (Delay, Timer, Interval, Timeout, DelaySubscription) run on the
// MainThread scheduler, i.e. on the engine's scaled clock; frame operators on its frame loop.
// UniRx's First/FirstOrDefault are operators (Rx.NET's FirstAsync/FirstOrDefaultAsync).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class Observable
    {
        // Factories.

        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }

        /// <summary>
        /// CreateSafe is the same as Create in this stub; UniRx's CreateSafe also detaches the
        /// subscription when an exception is raised in the OnNext pipeline, and nothing here adds
        /// that.
        /// </summary>
        public static IObservable<T> CreateSafe<T>(Func<IObserver<T>, IDisposable> subscribe) { return Rx.Create(subscribe); }

        public static IObservable<T> Empty<T>() { return Rx.Empty<T>(ImmediateScheduler.Instance); }

        public static IObservable<T> Empty<T>(T witness) { return Empty<T>(); }

        public static IObservable<T> Return<T>(T value) { return Rx.Return(value, ImmediateScheduler.Instance); }

        public static IObservable<Unit> ReturnUnit() { return Return(Unit.Default); }

        public static IObservable<T> Throw<T>(Exception error) { return Rx.Throw<T>(error, ImmediateScheduler.Instance); }

        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) { return Rx.Defer(observableFactory); }

        // Observable.Start runs its work on the scheduler at once (a hot observable). Without a
        // scheduler UniRx would use the thread pool; the engine stand-in has one thread, so the
        // work goes to the main thread, as UniRx does where it has no threads.
        public static IObservable<Unit> Start(Action action) { return Start(action, Scheduler.MainThread); }

        public static IObservable<Unit> Start(Action action, IScheduler scheduler)
        {
            return Rx.Start(action, scheduler.Rx()).Select(_ => Unit.Default);
        }

        public static IObservable<T> Start<T>(Func<T> function) { return Start(function, Scheduler.MainThread); }

        public static IObservable<T> Start<T>(Func<T> function, IScheduler scheduler) { return Rx.Start(function, scheduler.Rx()); }

        public static IObservable<long> Timer(TimeSpan dueTime) { return Rx.Timer(dueTime, Scheduler.Time); }

        public static IObservable<long> Interval(TimeSpan period) { return Rx.Interval(period, Scheduler.Time); }

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler)
        {
            return Rx.Create<T>(observer =>
            {
                Action<T> handler = observer.OnNext;
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }

        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler)
        {
            return Rx.Create<Unit>(observer =>
            {
                Action handler = () => observer.OnNext(Unit.Default);
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });
        }

        /// <summary>Emits once and completes in the next frame.</summary>
        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update)
        {
            // The frameCountType argument is ignored here and the wait is always one frame of the
            // engine loop, whereas UniRx waits on the loop that frameCountType chooses (Update,
            // FixedUpdate or end of frame).
            return Rx.Create<Unit>(observer => Frames.After(1, () =>
            {
                observer.OnNext(Unit.Default);
                observer.OnCompleted();
            }));
        }

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) { return source.ToObservable(CurrentThreadScheduler.Instance); }

        private static IObservable<T> ToObservable<T>(this IEnumerable<T> source, System.Reactive.Concurrency.IScheduler scheduler)
        {
            return Rx.ToObservable(source, scheduler);
        }

        public static IObservable<T> Concat<T>(params IObservable<T>[] sources) { return Rx.Concat(sources); }

        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            return Rx.Concat(new[] { first }.Concat(seconds));
        }

        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Concat(sources); }

        public static IObservable<T> Concat<T>(this IObservable<IObservable<T>> sources) { return Rx.Concat(sources); }

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) { return Rx.Merge(sources.ToObservable(ImmediateScheduler.Instance)); }

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] seconds)
        {
            return Rx.Merge(new[] { first }.Concat(seconds).ToObservable(ImmediateScheduler.Instance));
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) { return Rx.Merge(sources.ToObservable(ImmediateScheduler.Instance)); }

        public static IObservable<T> Merge<T>(this IObservable<IObservable<T>> sources) { return Rx.Merge(sources); }

        public static IObservable<T> Repeat<T>(this IObservable<T> source) { return Rx.Repeat(source); }

        // Operators.

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector) { return Rx.Select(source, selector); }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, int, TR> selector) { return Rx.Select(source, selector); }

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.Where(source, predicate); }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, Func<T, IObservable<TR>> selector) { return Rx.SelectMany(source, selector); }

        public static IObservable<TR> SelectMany<T, TR>(this IObservable<T> source, IObservable<TR> other) { return Rx.SelectMany(source, _ => other); }

        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) { return Rx.Switch(sources); }

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) { return Rx.Do(source, onNext); }

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) { return Rx.Do(source, _ => { }, onCompleted); }

        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action onSubscribe)
        {
            return Rx.Create<T>(observer =>
            {
                onSubscribe();
                return source.Subscribe(observer);
            });
        }

        /// <summary>Calls the action when the subscription is disposed before the source ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel)
        {
            return Rx.Create<T>(observer =>
            {
                bool ended = false;
                var subscription = source.Subscribe(
                    observer.OnNext,
                    e => { ended = true; observer.OnError(e); },
                    () => { ended = true; observer.OnCompleted(); });
                return Disposable.Create(() =>
                {
                    subscription.Dispose();
                    if (!ended) onCancel();
                });
            });
        }

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) { return Rx.Finally(source, finallyAction); }

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> errorHandler)
            where TException : Exception
        {
            return Rx.Catch(source, errorHandler);
        }

        public static IObservable<T> First<T>(this IObservable<T> source) { return Rx.FirstAsync(source); }

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.FirstAsync(source, predicate); }

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source) { return Rx.FirstOrDefaultAsync(source); }

        public static IObservable<T> FirstOrDefault<T>(this IObservable<T> source, Func<T, bool> predicate) { return Rx.FirstOrDefaultAsync(source, predicate); }

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) { return Rx.Skip(source, count); }

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) { return Rx.TakeUntil(source, other); }

        public static IObservable<TR> Zip<T, T2, TR>(this IObservable<T> source, IObservable<T2> second, Func<T, T2, TR> selector)
        {
            return Rx.Zip(source, second, selector);
        }

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count) { return Rx.Buffer(source, count); }

        public static IObservable<T[]> ToArray<T>(this IObservable<T> source) { return Rx.ToArray(source); }

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) { return Rx.Select(source, _ => Unit.Default); }

        public static IObservable<T> AsObservable<T>(this IObservable<T> source) { return Rx.AsObservable(source); }

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Delay(source, dueTime, Scheduler.Time); }

        public static IObservable<T> DelaySubscription<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.DelaySubscription(source, dueTime, Scheduler.Time); }

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) { return Rx.Timeout(source, dueTime, Scheduler.Time); }

        /// <summary>Passes on each notification (completion too) this many frames later.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            // The frameCountType argument is ignored in this stub, so every delay counts frames of
            // the one engine loop, whereas UniRx counts on the loop that frameCountType chooses.
            return Rx.Create<T>(observer =>
            {
                var pending = new CompositeDisposable();
                pending.Add(source.Subscribe(
                    x => pending.Add(Frames.After(frameCount, () => observer.OnNext(x))),
                    e => pending.Add(Frames.After(frameCount, () => observer.OnError(e))),
                    () => pending.Add(Frames.After(frameCount, observer.OnCompleted))));
                return pending;
            });
        }

        public static IObservable<T> DelayFrameSubscription<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update)
        {
            // As with DelayFrame, frameCountType is ignored here, unlike UniRx, which waits on the
            // loop that frameCountType chooses.
            return Rx.Create<T>(observer =>
            {
                var subscription = new System.Reactive.Disposables.SerialDisposable();
                var wait = Frames.After(frameCount, () => subscription.Disposable = source.Subscribe(observer));
                return new System.Reactive.Disposables.CompositeDisposable(wait, subscription);
            });
        }

        /// <summary>Emits the operation and completes once it is done, checked each frame.</summary>
        public static IObservable<AsyncOperation> AsObservable(this AsyncOperation asyncOperation)
        {
            return asyncOperation.AsAsyncOperationObservable();
        }

        public static IObservable<T> AsAsyncOperationObservable<T>(this T asyncOperation) where T : AsyncOperation
        {
            return Rx.Create<T>(observer =>
            {
                var subscription = new System.Reactive.Disposables.SerialDisposable();
                Action check = null;
                check = () =>
                {
                    if (!asyncOperation.isDone)
                    {
                        subscription.Disposable = Frames.After(1, check);
                        return;
                    }
                    observer.OnNext(asyncOperation);
                    observer.OnCompleted();
                };
                subscription.Disposable = Frames.After(0, check);
                return subscription;
            });
        }
    }
}
