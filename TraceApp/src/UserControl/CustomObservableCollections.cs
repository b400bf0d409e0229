/*
 * Extends ObservableCollection with bulk add, remove and insert. Each method changes the inner
 * Items list directly, so no per-item notices fire, then raises a single Reset notice so bound
 * views reload the whole list once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TraceApp.UserControl
{
    public class CustomObservableCollections<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            foreach (var i in collection) Items.Add(i);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveRange(IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            foreach (var i in collection) Items.Remove(i);
            // A Reset notice is raised even when some items were not in the collection.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void InsertRange(int startIndex, IEnumerable<T> collection)
        {
            if (collection == null) throw new ArgumentNullException(nameof(collection));
            // startIndex goes up after each insert so the items keep their source order; inserting
            // [a, b] at 2 puts a at 2 and b at 3.
            foreach (var i in collection) Items.Insert(startIndex++, i);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
