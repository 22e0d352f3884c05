// Stand-in for UniRx (UniRx.Triggers, UnityUIComponentExtensions): trigger components that turn Unity messages into streams.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UniRx.Triggers
{
    // Disposes what AddTo gave it when its object is destroyed; one added after that is disposed at once.
    [DisallowMultipleComponent]
    public partial class ObservableDestroyTrigger : MonoBehaviour
    {
        [NonSerialized] private List<IDisposable> disposables = new List<IDisposable>();
        [NonSerialized] private bool calledDestroy, awoken, monitored;

        public void AddDisposableOnDestroy(IDisposable disposable)
        {
            if (calledDestroy) { disposable.Dispose(); return; }
            (disposables ??= new List<IDisposable>()).Add(disposable);
            if (awoken || monitored || gameObject.activeInHierarchy) return;
            // Unity sends no OnDestroy to an object that never woke: watch each frame until it wakes or is gone.
            monitored = true;
            Action check = null;
            check = () =>
            {
                if (this != null && !awoken) return;
                FramePump.EndOfFrame.Remove(check);
                if (this == null) OnDestroy();
            };
            FramePump.EndOfFrame.Add(check);
        }

        private void Awake() => awoken = true;

        private void OnDestroy()
        {
            if (calledDestroy) return;
            calledDestroy = true;
            var list = disposables;
            disposables = null;
            if (list == null) return;
            foreach (var d in list) d.Dispose();
        }
    }

    // One trigger class per handler interface, so a trigger makes its object a target only for that event.
    public abstract partial class ObservablePointerTriggerBase : MonoBehaviour
    {
        [NonSerialized] private Subject<PointerEventData> subject;

        protected void Raise(PointerEventData eventData) => subject?.OnNext(eventData);
        internal IObservable<PointerEventData> Observe() => subject ??= new Subject<PointerEventData>();
        private void OnDestroy() => subject?.OnCompleted();
    }

    public partial class ObservablePointerClickTrigger : ObservablePointerTriggerBase, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => Raise(eventData);
    }

    public partial class ObservablePointerDownTrigger : ObservablePointerTriggerBase, IPointerDownHandler
    {
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData) => Raise(eventData);
    }

    public partial class ObservablePointerUpTrigger : ObservablePointerTriggerBase, IPointerUpHandler
    {
        void IPointerUpHandler.OnPointerUp(PointerEventData eventData) => Raise(eventData);
    }

    public partial class ObservablePointerEnterTrigger : ObservablePointerTriggerBase, IPointerEnterHandler
    {
        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => Raise(eventData);
    }

    public partial class ObservablePointerExitTrigger : ObservablePointerTriggerBase, IPointerExitHandler
    {
        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => Raise(eventData);
    }

    public static partial class ObservableTriggerExtensions
    {
        private static IObservable<PointerEventData> On<T>(Component component) where T : ObservablePointerTriggerBase
        {
            if (component == null || component.gameObject == null) return Observable.Empty<PointerEventData>();
            var trigger = component.GetComponent<T>();
            return (trigger != null ? trigger : component.gameObject.AddComponent<T>()).Observe();
        }

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this Component component) => On<ObservablePointerClickTrigger>(component);
        public static IObservable<PointerEventData> OnPointerDownAsObservable(this Component component) => On<ObservablePointerDownTrigger>(component);
        public static IObservable<PointerEventData> OnPointerUpAsObservable(this Component component) => On<ObservablePointerUpTrigger>(component);
        public static IObservable<PointerEventData> OnPointerEnterAsObservable(this Component component) => On<ObservablePointerEnterTrigger>(component);
        public static IObservable<PointerEventData> OnPointerExitAsObservable(this Component component) => On<ObservablePointerExitTrigger>(component);
    }
}

namespace UniRx
{
    public static partial class UnityUIComponentExtensions
    {
        // Listens on onClick while subscribed.
        public static IObservable<Unit> OnClickAsObservable(this Button button)
        {
            return new AnonymousObservable<Unit>(o =>
            {
                UnityAction call = () => o.OnNext(Unit.Default);
                button.onClick.AddListener(call);
                return Disposable.Create(() => button.onClick.RemoveListener(call));
            });
        }
    }
}
