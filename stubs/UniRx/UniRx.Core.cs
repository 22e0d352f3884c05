// Stand-in for UniRx: Unit, Subject, observers, disposables and the Subscribe/AddTo extensions.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UniRx
{
    [Serializable]
    public partial struct Unit : IEquatable<Unit>
    {
        public static Unit Default => default;
        public bool Equals(Unit other) => true;
        public override bool Equals(object obj) => obj is Unit;
        public override int GetHashCode() => 0;
        public override string ToString() => "()";
        public static bool operator ==(Unit a, Unit b) => true;
        public static bool operator !=(Unit a, Unit b) => false;
    }

    // Synchronous: OnNext reaches the observers subscribed at that moment; an exception from one goes to the caller.
    public partial class Subject<T> : IObserver<T>, IObservable<T>, IDisposable
    {
        /// <summary>
        /// The observer array is read and replaced without any lock in this stub. UniRx's Subject
        /// takes a lock when it subscribes, unsubscribes, completes, fails or is disposed.
        /// </summary>
        private IObserver<T>[] observers = new IObserver<T>[0];
        private bool isStopped, isDisposed;
        private Exception error;

        public void OnNext(T value)
        {
            Check();
            if (isStopped) return;
            foreach (var o in observers) o.OnNext(value);
        }

        public void OnError(Exception e)
        {
            Check();
            if (isStopped) return;
            isStopped = true;
            error = e;
            var list = observers;
            observers = new IObserver<T>[0];
            foreach (var o in list) o.OnError(e);
        }

        public void OnCompleted()
        {
            Check();
            if (isStopped) return;
            isStopped = true;
            var list = observers;
            observers = new IObserver<T>[0];
            foreach (var o in list) o.OnCompleted();
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (observer == null) throw new ArgumentNullException(nameof(observer));
            Check();
            if (isStopped)
            {
                if (error != null) observer.OnError(error); else observer.OnCompleted();
                return Disposable.Empty;
            }
            var list = new IObserver<T>[observers.Length + 1];
            observers.CopyTo(list, 0);
            list[observers.Length] = observer;
            observers = list;
            return Disposable.Create(() => Unsubscribe(observer));
        }

        private void Unsubscribe(IObserver<T> observer)
        {
            int i = Array.IndexOf(observers, observer);
            if (i < 0) return;
            var list = new List<IObserver<T>>(observers);
            list.RemoveAt(i);
            observers = list.ToArray();
        }

        public void Dispose()
        {
            isDisposed = true;
            observers = new IObserver<T>[0];
        }

        private void Check()
        {
            if (isDisposed) throw new ObjectDisposedException("Subject");
        }
    }

    internal sealed class AnonymousObserver<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;
        private bool isStopped;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        // No safe wrapper: an exception from onNext goes to the publisher and the subscription stays.
        public void OnNext(T value) { if (!isStopped) onNext(value); }
        public void OnError(Exception e) { if (isStopped) return; isStopped = true; onError(e); }
        public void OnCompleted() { if (isStopped) return; isStopped = true; onCompleted(); }
    }

    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;
        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }
        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer) ?? Disposable.Empty;
    }

    public static partial class Disposable
    {
        public static readonly IDisposable Empty = new ActionDisposable(null);
        public static IDisposable Create(Action dispose) => new ActionDisposable(dispose);

        private sealed class ActionDisposable : IDisposable
        {
            private Action dispose;
            public ActionDisposable(Action dispose) { this.dispose = dispose; }
            public void Dispose() { var d = dispose; dispose = null; d?.Invoke(); }
        }
    }

    public partial class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        /// <summary>
        /// The list has no lock in this stub, unlike UniRx's CompositeDisposable, which guards
        /// every change with a lock.
        /// </summary>
        private readonly List<IDisposable> disposables = new List<IDisposable>();

        public bool IsDisposed { get; private set; }
        public int Count => disposables.Count;
        public bool IsReadOnly => false;

        public void Add(IDisposable item)
        {
            if (item == null) throw new ArgumentNullException(nameof(item));
            if (IsDisposed) item.Dispose(); else disposables.Add(item);
        }

        public bool Remove(IDisposable item)
        {
            // A null item gives false in this stub. UniRx throws ArgumentNullException for it.
            if (item == null || !disposables.Remove(item)) return false;
            item.Dispose();
            return true;
        }

        public void Clear()
        {
            var list = disposables.ToArray();
            disposables.Clear();
            foreach (var d in list) d.Dispose();
        }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Clear();
        }

        public bool Contains(IDisposable item) => disposables.Contains(item);
        public void CopyTo(IDisposable[] array, int arrayIndex) => disposables.CopyTo(array, arrayIndex);
        public IEnumerator<IDisposable> GetEnumerator() => new List<IDisposable>(disposables).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static partial class ObservableExtensions
    {
        private static readonly Action<Exception> Rethrow = e => System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e).Throw();
        private static readonly Action Nop = () => { };

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => source.Subscribe(onNext, Rethrow, Nop);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) => source.Subscribe(onNext, onError, Nop);
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action onCompleted) => source.Subscribe(onNext, Rethrow, onCompleted);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError, Action onCompleted)
            => source.Subscribe(new AnonymousObserver<T>(onNext, onError, onCompleted));

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext)
            => source.Subscribe(x => onNext(x, state));

        public static IDisposable SubscribeWithState<T, TState>(this IObservable<T> source, TState state, Action<T, TState> onNext, Action<TState> onCompleted)
            => source.Subscribe(x => onNext(x, state), () => onCompleted(state));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext)
            => source.Subscribe(x => onNext(x, state1, state2));

        public static IDisposable SubscribeWithState2<T, TState1, TState2>(this IObservable<T> source, TState1 state1, TState2 state2, Action<T, TState1, TState2> onNext, Action<TState1, TState2> onCompleted)
            => source.Subscribe(x => onNext(x, state1, state2), () => onCompleted(state1, state2));
    }

    public static partial class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable
        {
            if (component == null) { disposable.Dispose(); return disposable; }
            return disposable.AddTo(component.gameObject);
        }

        // Disposed when the object is destroyed, through a hidden trigger component, as UniRx does.
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null) { disposable.Dispose(); return disposable; }
            var trigger = gameObject.GetComponent<Triggers.ObservableDestroyTrigger>();
            if (trigger == null) trigger = gameObject.AddComponent<Triggers.ObservableDestroyTrigger>();
            trigger.AddDisposableOnDestroy(disposable);
            return disposable;
        }
    }
}
