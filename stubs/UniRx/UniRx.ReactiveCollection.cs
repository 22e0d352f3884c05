// Stand-in for UniRx: ReactiveCollection, ReactiveDictionary and their change events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UniRx
{
    public partial struct CollectionAddEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionAddEvent(int index, T value) { Index = index; Value = value; }
    }

    public partial struct CollectionRemoveEvent<T>
    {
        public int Index { get; }
        public T Value { get; }
        public CollectionRemoveEvent(int index, T value) { Index = index; Value = value; }
    }

    public partial struct CollectionReplaceEvent<T>
    {
        public int Index { get; }
        public T OldValue { get; }
        public T NewValue { get; }
        public CollectionReplaceEvent(int index, T oldValue, T newValue) { Index = index; OldValue = oldValue; NewValue = newValue; }
    }

    public partial struct CollectionMoveEvent<T>
    {
        public int OldIndex { get; }
        public int NewIndex { get; }
        public T Value { get; }
        public CollectionMoveEvent(int oldIndex, int newIndex, T value) { OldIndex = oldIndex; NewIndex = newIndex; Value = value; }
    }

    public partial struct DictionaryAddEvent<TKey, TValue>
    {
        public TKey Key { get; }
        public TValue Value { get; }
        public DictionaryAddEvent(TKey key, TValue value) { Key = key; Value = value; }
    }

    [Serializable]
    public partial class ReactiveCollection<T> : Collection<T>, IDisposable
    {
        [NonSerialized] private Subject<CollectionAddEvent<T>> add;
        [NonSerialized] private Subject<CollectionRemoveEvent<T>> remove;
        [NonSerialized] private Subject<CollectionReplaceEvent<T>> replace;
        [NonSerialized] private Subject<CollectionMoveEvent<T>> move;
        [NonSerialized] private Subject<Unit> reset;
        [NonSerialized] private Subject<int> countChanged;

        public ReactiveCollection() { }
        public ReactiveCollection(IEnumerable<T> collection) : base(new List<T>(collection)) { }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            add?.OnNext(new CollectionAddEvent<T>(index, item));
            countChanged?.OnNext(Count);
        }

        protected override void RemoveItem(int index)
        {
            T old = this[index];
            base.RemoveItem(index);
            remove?.OnNext(new CollectionRemoveEvent<T>(index, old));
            countChanged?.OnNext(Count);
        }

        protected override void SetItem(int index, T item)
        {
            T old = this[index];
            base.SetItem(index, item);
            replace?.OnNext(new CollectionReplaceEvent<T>(index, old, item));
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            reset?.OnNext(Unit.Default);
            if (before > 0) countChanged?.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => add ??= new Subject<CollectionAddEvent<T>>();
        public IObservable<CollectionRemoveEvent<T>> ObserveRemove() => remove ??= new Subject<CollectionRemoveEvent<T>>();
        public IObservable<CollectionReplaceEvent<T>> ObserveReplace() => replace ??= new Subject<CollectionReplaceEvent<T>>();
        /// <summary>
        /// No method in this stub moves an item, so this stream never emits. UniRx's
        /// ReactiveCollection has Move(oldIndex, newIndex), which sends a move event.
        /// </summary>
        public IObservable<CollectionMoveEvent<T>> ObserveMove() => move ??= new Subject<CollectionMoveEvent<T>>();
        public IObservable<Unit> ObserveReset() => reset ??= new Subject<Unit>();

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var s = countChanged ??= new Subject<int>();
            return notifyCurrentCount ? s.StartWith(Count) : s;
        }

        public void Dispose()
        {
            add?.OnCompleted(); remove?.OnCompleted(); replace?.OnCompleted();
            move?.OnCompleted(); reset?.OnCompleted(); countChanged?.OnCompleted();
        }
    }

    [Serializable]
    public partial class ReactiveDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IDisposable
    {
        [NonSerialized] private Dictionary<TKey, TValue> inner;
        [NonSerialized] private Subject<DictionaryAddEvent<TKey, TValue>> add;
        [NonSerialized] private Subject<int> countChanged;

        public ReactiveDictionary() : this(new Dictionary<TKey, TValue>()) { }
        public ReactiveDictionary(Dictionary<TKey, TValue> innerDictionary) { inner = innerDictionary; }

        public TValue this[TKey key]
        {
            get => Inner[key];
            set
            {
                // Overwriting an existing key here sends no event. UniRx's ReactiveDictionary
                // sends a replace event for it.
                if (Inner.ContainsKey(key)) Inner[key] = value;
                else Add(key, value);
            }
        }

        private Dictionary<TKey, TValue> Inner => inner ??= new Dictionary<TKey, TValue>();
        public int Count => Inner.Count;
        public ICollection<TKey> Keys => Inner.Keys;
        public ICollection<TValue> Values => Inner.Values;
        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            Inner.Add(key, value);
            add?.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            countChanged?.OnNext(Count);
        }

        public bool Remove(TKey key)
        {
            // A successful removal reports only the new count. UniRx also sends a remove event,
            // and this stub offers no stream for one.
            if (!Inner.Remove(key)) return false;
            countChanged?.OnNext(Count);
            return true;
        }

        public void Clear()
        {
            int before = Count;
            // Clearing sends no reset event here, unlike UniRx, which sends one before it reports
            // the count change.
            Inner.Clear();
            if (before > 0) countChanged?.OnNext(Count);
        }

        public bool ContainsKey(TKey key) => Inner.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => Inner.TryGetValue(key, out value);
        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)Inner).Contains(item);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)Inner).CopyTo(array, arrayIndex);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => Inner.GetEnumerator();
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => Inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Inner.GetEnumerator();

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => add ??= new Subject<DictionaryAddEvent<TKey, TValue>>();

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false)
        {
            var s = countChanged ??= new Subject<int>();
            return notifyCurrentCount ? s.StartWith(Count) : s;
        }

        public void Dispose()
        {
            add?.OnCompleted();
            countChanged?.OnCompleted();
        }
    }
}
