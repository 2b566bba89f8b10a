// Stand-in for UniRx's core types (Unit, subjects, reactive properties, disposables, schedulers),
// handing the work on to Rx.NET (System.Reactive). The scripts see only these names; the time
// schedulers run on the engine stand-in's simulated clock.
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using RxSubject = System.Reactive.Subjects.Subject<object>;

namespace UniRx
{
    [Serializable]
    public struct Unit : IEquatable<Unit>
    {
        public static Unit Default { get { return default(Unit); } }

        public bool Equals(Unit other) { return true; }

        public override bool Equals(object obj) { return obj is Unit; }

        public override int GetHashCode() { return 0; }
    }

    public interface ISubject<TSource, TResult> : IObserver<TSource>, IObservable<TResult>
    {
    }

    public interface ISubject<T> : ISubject<T, T>
    {
    }

    public sealed class Subject<T> : ISubject<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> _inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) { _inner.OnNext(value); }

        public void OnError(Exception error) { _inner.OnError(error); }

        public void OnCompleted() { _inner.OnCompleted(); }

        public IDisposable Subscribe(IObserver<T> observer) { return _inner.Subscribe(observer); }

        public void Dispose() { _inner.Dispose(); }
    }

    /// <summary>A value whose changes are observable; a new subscriber gets the current value first.</summary>
    public class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        private readonly System.Reactive.Subjects.Subject<T> _changes = new System.Reactive.Subjects.Subject<T>();
        private T _value;

        public T Value
        {
            get { return _value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                _changes.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Once Dispose has run, this stub still sends the current value and then throws
            // ObjectDisposedException from the disposed Rx.NET subject, unlike UniRx, which gives
            // a late subscriber only OnCompleted.
            observer.OnNext(_value);
            return _changes.Subscribe(observer);
        }

        public void Dispose()
        {
            _changes.OnCompleted();
            _changes.Dispose();
        }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
    }

    public sealed class CompositeDisposable : IDisposable
    {
        private readonly System.Reactive.Disposables.CompositeDisposable _inner = new System.Reactive.Disposables.CompositeDisposable();

        public void Add(IDisposable item) { _inner.Add(item); }

        public void Clear() { _inner.Clear(); }

        public void Dispose() { _inner.Dispose(); }
    }

    public static class Disposable
    {
        public static readonly IDisposable Empty = System.Reactive.Disposables.Disposable.Empty;

        public static IDisposable Create(Action disposeAction) { return System.Reactive.Disposables.Disposable.Create(disposeAction); }
    }

    public enum FrameCountType
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }
}
