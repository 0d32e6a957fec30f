using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseTools.Core.Utility
{
    public static class ListExtensions
    {
        public static int RemoveAll<T>(this IList<T> list, Func<T, bool> predicate)
        {
            var numberOfRemovedElements = 0;

            // Walking backwards keeps the indexes of unvisited items stable when one is removed.
            for(int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    list.RemoveAt(i);
                    numberOfRemovedElements++;
                }
            }

            return numberOfRemovedElements;
        }

        public static int RemoveAll<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            var itemsToRemove = collection.Where(predicate).ToList();
            foreach (var item in itemsToRemove)
            {
                collection.Remove(item);
            }

            return itemsToRemove.Count;
        }

        /// <summary>
        /// Only a collection that is also a list has positions to insert at.
        /// </summary>
        public static void Insert<T>(this ICollection<T> collection, int index, T item)
        {
            ((IList<T>)collection).Insert(index, item);
        }

        /// <summary>
        /// Order-sensitive; two nulls are equal, a null and a sequence are not.
        /// </summary>
        public static bool IsSequenceEqualTo<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null || second == null)
                return first == null && second == null;

            return first.SequenceEqual(second, comparer ?? EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Order-insensitive: both hold the same items, each as many times.
        /// </summary>
        public static bool IsEquivalentTo<T>(this IEnumerable<T> first, IEnumerable<T> second, IEqualityComparer<T> comparer = null)
        {
            if (first == null || second == null)
                return first == null && second == null;

            comparer = comparer ?? EqualityComparer<T>.Default;
            var remaining = second.ToList();
            foreach (var item in first)
            {
                var index = remaining.FindIndex(other => comparer.Equals(item, other));
                if (index < 0)
                    return false;
                remaining.RemoveAt(index);
            }

            return remaining.Count == 0;
        }

        public static void InsertSorted<T>(this IList<T> collection, T item) where T : IComparable<T>
        {
            InsertSorted(collection, item, Comparer<T>.Create((x, y) => x.CompareTo(y)));
        }

        /// <summary>
        /// Assumes the collection is already sorted by comparerFunction; otherwise the chosen
        /// position means nothing.
        /// </summary>
        public static void InsertSorted<T>(this IList<T> collection, T item, IComparer<T> comparerFunction)
        {
            if (collection.Count == 0)
            {
                // Collection is empty - add 'item' and return
                collection.Add(item);
            }
            else if (comparerFunction.Compare(item, collection[collection.Count - 1]) >= 0)
            {
                // 'item' is greater than the last value in the collection
                // Don't use Binary search on this case
                collection.Add(item);
            }
            else if (comparerFunction.Compare(item, collection[0]) <= 0)
            {
                // 'item' is less than the first value in the collection
                // Don't use Binary search on this case
                collection.Insert(0, item);
            }
            else
            {
                // Binary search
                var idx = Array.BinarySearch(collection.ToArray(), item, comparerFunction);
                // A negative result is the complement of the first larger element's index:
                // inserting 4 into [1,3,5] gives ~2, so idx is 2.
                if (idx < 0)
                {
                    // When 'item' is not found in the collection,
                    // use the index-modified return value from the BinarySearch method
                    idx = ~idx;
                }

                // Use insert method to add 'item' to 'idx'
                collection.Insert(idx, item);
            }
        }

        /// <summary>
        /// Keeps order; 5 items with chunkSize 2 give [[a,b],[c,d],[e]]. A chunkSize of zero throws
        /// on division.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
