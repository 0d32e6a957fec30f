/*
 * Keeps one ObservableCollection in step with several source sequences laid end to end, converting
 * each item on the way in. The constructor copies every source and records in _counts how many
 * items each one contributed. OnSourceChanged later uses those counts to find where a source's
 * block starts and patches only that block. Sources that do not raise CollectionChanged are copied
 * once and never followed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace BaseTools.Core.Common
{
    /// <summary>
    /// A flat view of several source sequences, each item converted. Changes of observable
    /// sources are repeated at the matching position.
    /// </summary>
    public class ConcatenatedCollection<TSource, TTarget> : ObservableCollection<TTarget>
    {
        private readonly IEnumerable<TSource>[] _sources;
        /// <summary>
        /// _counts[i] is the number of target items that source i currently occupies. The sum of
        /// the entries before i is where that block starts.
        /// </summary>
        private readonly int[] _counts;
        private readonly Func<TSource, TTarget> _convert;
        private readonly Func<TTarget, TSource> _convertBack;

        public ConcatenatedCollection()
        {
            _sources = new IEnumerable<TSource>[0];
            _counts = new int[0];
        }

        public ConcatenatedCollection(IEnumerable<IEnumerable<TSource>> sources, Func<TSource, TTarget> convert, Func<TTarget, TSource> convertBack)
        {
            // A null source becomes an empty one, so it still keeps its slot, with a count of 0.
            _sources = sources.Select(s => s ?? Enumerable.Empty<TSource>()).ToArray();
            _counts = new int[_sources.Length];
            _convert = convert;
            _convertBack = convertBack;

            for (int i = 0; i < _sources.Length; i++)
            {
                foreach (var item in _sources[i])
                {
                    // Items.Add fills the list without raising collection events during
                    // construction.
                    Items.Add(_convert(item));
                    _counts[i]++;
                }

                if (_sources[i] is INotifyCollectionChanged observable)
                {
                    // A copy of i, so each handler keeps its own source index rather than the
                    // loop's final value.
                    var sourceIndex = i;
                    observable.CollectionChanged += (s, e) => OnSourceChanged(sourceIndex, e);
                }
            }
        }

        private void OnSourceChanged(int sourceIndex, NotifyCollectionChangedEventArgs e)
        {
            // Example: with counts [2, 3, 1], a change in source 2 gives an offset of 5, and
            // adding two items at NewStartingIndex 1 inserts them at 6 and 7.
            var offset = _counts.Take(sourceIndex).Sum();
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        InsertItem(offset + e.NewStartingIndex + i, _convert((TSource)e.NewItems[i]));
                    }
                    _counts[sourceIndex] += e.NewItems.Count;
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        RemoveItem(offset + e.OldStartingIndex);
                    }
                    _counts[sourceIndex] -= e.OldItems.Count;
                    break;
                // Replace, Move, Reset, and any Add or Remove without an index land here: the
                // whole block is dropped and the source is enumerated again. The post-increment
                // places items at offset, offset+1, and so on.
                default:
                    for (int i = 0; i < _counts[sourceIndex]; i++)
                    {
                        RemoveItem(offset);
                    }
                    _counts[sourceIndex] = 0;
                    foreach (var item in _sources[sourceIndex])
                    {
                        InsertItem(offset + _counts[sourceIndex]++, _convert(item));
                    }
                    break;
            }
        }
    }
}
