/*
 * Wraps a private Dictionary and raises notifications after each change made through its own
 * indexer setter, Add, a successful Remove or Clear. Lookups, the Keys and Values views and
 * enumeration go straight to the inner dictionary and raise nothing. Every change is reported the
 * same way, as a Reset plus changes of Count and "Item[]", so listeners must re-read the whole
 * collection rather than apply single-item edits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace LanriVex
{
    /// <summary>
    /// A dictionary that reports its changes to bindings.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> _items = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get => _items[key];
            set
            {
                _items[key] = value;
                // Notifies even when the same value is assigned again, since no comparison is
                // made.
                OnChanged();
            }
        }

        public ICollection<TKey> Keys => _items.Keys;

        public ICollection<TValue> Values => _items.Values;

        public int Count => _items.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            // Dictionary.Add throws on a duplicate key before OnChanged runs, so a failed add
            // raises no event.
            _items.Add(key, value);
            OnChanged();
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            var removed = _items.Remove(key);
            if (removed)
            {
                OnChanged();
            }
            return removed;
        }

        /// <summary>
        /// The &amp;&amp; means a pair whose key matches but whose value differs is neither removed
        /// nor reported.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

        public void Clear()
        {
            _items.Clear();
            OnChanged();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).Contains(item);

        public bool ContainsKey(TKey key) => _items.ContainsKey(key);

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_items).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => _items.GetEnumerator();

        private void OnChanged()
        {
            // Reset carries no old or new items, which is why a single shape of event serves every
            // kind of change.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }
    }
}
