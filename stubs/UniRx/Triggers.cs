// Stand-in for UniRx.Triggers: hidden components that turn an object's messages (Update,
// OnEnable, OnDisable, OnDestroy) and its pointer and drag events into observables.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UniRx.Triggers
{
    /// <summary>
    /// UniRx's ObservableTriggerBase also offers AwakeAsObservable, StartAsObservable and
    /// OnDestroyAsObservable; this stub keeps only the hook that completes a trigger's subjects
    /// when the object is destroyed.
    /// </summary>
    public abstract class ObservableTriggerBase : MonoBehaviour
    {
        private void OnDestroy()
        {
            RaiseOnCompletedOnDestroy();
        }

        protected abstract void RaiseOnCompletedOnDestroy();
    }

    /// <summary>
    /// Unlike UniRx's ObservableDestroyTrigger, this stub has no OnDestroyAsObservable; it only
    /// disposes what was handed to AddDisposableOnDestroy, at once if the object is already
    /// destroyed.
    /// </summary>
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();
        private bool _destroyed;

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (_destroyed) disposable.Dispose();
            else _disposables.Add(disposable);
        }

        private void OnDestroy()
        {
            _destroyed = true;
            foreach (var d in _disposables.ToArray()) d.Dispose();
            _disposables.Clear();
        }
    }

    public class ObservableUpdateTrigger : ObservableTriggerBase
    {
        private Subject<Unit> _update;

        private void Update() { _update?.OnNext(Unit.Default); }

        public IObservable<Unit> UpdateAsObservable() { return _update ?? (_update = new Subject<Unit>()); }

        protected override void RaiseOnCompletedOnDestroy() { _update?.OnCompleted(); }
    }

    public class ObservableEnableTrigger : ObservableTriggerBase
    {
        private Subject<Unit> _onEnable;
        private Subject<Unit> _onDisable;

        private void OnEnable() { _onEnable?.OnNext(Unit.Default); }

        private void OnDisable() { _onDisable?.OnNext(Unit.Default); }

        public IObservable<Unit> OnEnableAsObservable() { return _onEnable ?? (_onEnable = new Subject<Unit>()); }

        public IObservable<Unit> OnDisableAsObservable() { return _onDisable ?? (_onDisable = new Subject<Unit>()); }

        protected override void RaiseOnCompletedOnDestroy()
        {
            _onEnable?.OnCompleted();
            _onDisable?.OnCompleted();
        }
    }

    public class ObservablePointerClickTrigger : ObservableTriggerBase, IPointerClickHandler
    {
        private Subject<PointerEventData> _onPointerClick;

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) { _onPointerClick?.OnNext(eventData); }

        public IObservable<PointerEventData> OnPointerClickAsObservable()
        {
            return _onPointerClick ?? (_onPointerClick = new Subject<PointerEventData>());
        }

        protected override void RaiseOnCompletedOnDestroy() { _onPointerClick?.OnCompleted(); }
    }

    public class ObservableBeginDragTrigger : ObservableTriggerBase, IBeginDragHandler
    {
        private Subject<PointerEventData> _onBeginDrag;

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData) { _onBeginDrag?.OnNext(eventData); }

        public IObservable<PointerEventData> OnBeginDragAsObservable() { return _onBeginDrag ?? (_onBeginDrag = new Subject<PointerEventData>()); }

        protected override void RaiseOnCompletedOnDestroy() { _onBeginDrag?.OnCompleted(); }
    }

    public class ObservableDragTrigger : ObservableTriggerBase, IDragHandler
    {
        private Subject<PointerEventData> _onDrag;

        void IDragHandler.OnDrag(PointerEventData eventData) { _onDrag?.OnNext(eventData); }

        public IObservable<PointerEventData> OnDragAsObservable() { return _onDrag ?? (_onDrag = new Subject<PointerEventData>()); }

        protected override void RaiseOnCompletedOnDestroy() { _onDrag?.OnCompleted(); }
    }

    public class ObservableEndDragTrigger : ObservableTriggerBase, IEndDragHandler
    {
        private Subject<PointerEventData> _onEndDrag;

        void IEndDragHandler.OnEndDrag(PointerEventData eventData) { _onEndDrag?.OnNext(eventData); }

        public IObservable<PointerEventData> OnEndDragAsObservable() { return _onEndDrag ?? (_onEndDrag = new Subject<PointerEventData>()); }

        protected override void RaiseOnCompletedOnDestroy() { _onEndDrag?.OnCompleted(); }
    }

    public static class ObservableTriggerExtensions
    {
        private static T Trigger<T>(GameObject gameObject) where T : Component
        {
            return gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
        }

        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            return component == null ? Observable.Empty<Unit>() : component.gameObject.UpdateAsObservable();
        }

        public static IObservable<Unit> UpdateAsObservable(this GameObject gameObject)
        {
            return gameObject == null ? Observable.Empty<Unit>() : Trigger<ObservableUpdateTrigger>(gameObject).UpdateAsObservable();
        }

        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject)
        {
            return gameObject == null ? Observable.Empty<Unit>() : Trigger<ObservableEnableTrigger>(gameObject).OnEnableAsObservable();
        }

        /// <summary>
        /// This overload has no null check and goes straight to component.gameObject, whereas UniRx
        /// gives an empty observable for a null component.
        /// </summary>
        public static IObservable<Unit> OnEnableAsObservable(this Component component) { return component.gameObject.OnEnableAsObservable(); }

        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject)
        {
            return gameObject == null ? Observable.Empty<Unit>() : Trigger<ObservableEnableTrigger>(gameObject).OnDisableAsObservable();
        }

        /// <summary>
        /// As with OnEnableAsObservable above, there is no null check here, whereas UniRx gives an
        /// empty observable for a null component.
        /// </summary>
        public static IObservable<Unit> OnDisableAsObservable(this Component component) { return component.gameObject.OnDisableAsObservable(); }

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Trigger<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();
        }

        public static IObservable<PointerEventData> OnBeginDragAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Trigger<ObservableBeginDragTrigger>(component.gameObject).OnBeginDragAsObservable();
        }

        public static IObservable<PointerEventData> OnDragAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Trigger<ObservableDragTrigger>(component.gameObject).OnDragAsObservable();
        }

        public static IObservable<PointerEventData> OnEndDragAsObservable(this UIBehaviour component)
        {
            return component == null ? Observable.Empty<PointerEventData>() : Trigger<ObservableEndDragTrigger>(component.gameObject).OnEndDragAsObservable();
        }
    }
}
