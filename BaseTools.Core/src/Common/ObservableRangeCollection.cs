/*
 * An ObservableCollection that can take many items at once and notify listeners a single time.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BaseTools.Core.Common
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        /// <summary>
        /// Adds every item, then raises one Reset instead of one event per item.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            // Refuses to change the collection from inside a CollectionChanged handler, as the
            // base methods do.
            CheckReentrancy();
            foreach (var item in collection)
            {
                // Items.Add skips the per-item events.
                Items.Add(item);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            // These are the same property names the base class raises, so bindings to Count and to
            // the indexer refresh. Reset tells listeners to re-read everything; it is raised even
            // when the added sequence was empty.
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
