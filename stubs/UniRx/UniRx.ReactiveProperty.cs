// Stand-in for UniRx: ReactiveProperty and its serializable typed forms.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    // Subscribe gives the current value, then each change; setting an equal value does not notify.
    [Serializable]
    public partial class ReactiveProperty<T> : IObservable<T>, IDisposable
    {
        [SerializeField] private T value;
        [NonSerialized] private Subject<T> publisher;
        [NonSerialized] private bool isDisposed;

        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                if (!isDisposed) publisher?.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (isDisposed) { observer.OnCompleted(); return Disposable.Empty; }
            var subscription = (publisher ??= new Subject<T>()).Subscribe(observer);
            observer.OnNext(value);
            return subscription;
        }

        public void Dispose()
        {
            if (isDisposed) return;
            isDisposed = true;
            var p = publisher;
            publisher = null;
            if (p == null) return;
            try { p.OnCompleted(); } finally { p.Dispose(); }
        }

        public override string ToString() => value == null ? "(null)" : value.ToString();
    }

    [Serializable]
    public partial class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty() { }
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    [Serializable]
    public partial class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    [Serializable]
    public partial class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty() { }
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    [Serializable]
    public partial class Vector3ReactiveProperty : ReactiveProperty<Vector3>
    {
        public Vector3ReactiveProperty() { }
        public Vector3ReactiveProperty(Vector3 initialValue) : base(initialValue) { }
    }

    // Inspector range for a numeric ReactiveProperty field; no runtime effect.
    [AttributeUsage(AttributeTargets.Field)]
    public partial class RangeReactivePropertyAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are thrown away. UniRx's attribute is a PropertyAttribute that keeps min
        /// and max for its inspector drawer.
        /// </summary>
        public RangeReactivePropertyAttribute(float min, float max) { }
    }
}
