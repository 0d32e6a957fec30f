/*
 * Builds comparers that treat two items as equal when a selected key is equal, using the key
 * type's default comparer for both equality and hashing. Because the hash comes from the same key,
 * items with equal keys land in the same bucket of a set or dictionary.
 */
using System;
using System.Collections.Generic;

namespace BaseTools.Core.Common
{
    public static class KeyEqualityComparer<T>
    {
        /// <summary>
        /// Compares and hashes items by the selected key.
        /// </summary>
        public static IEqualityComparer<T> Create<TKey>(Func<T, TKey> keySelector)
        {
            // Example: Create(p => p.Id) makes Distinct keep only the first item for each Id.
            var keyComparer = EqualityComparer<TKey>.Default;
            return new KeyComparer<TKey>(keySelector, keyComparer);
        }

        private class KeyComparer<TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> _keySelector;
            private readonly IEqualityComparer<TKey> _keyComparer;

            public KeyComparer(Func<T, TKey> keySelector, IEqualityComparer<TKey> keyComparer)
            {
                _keySelector = keySelector;
                _keyComparer = keyComparer;
            }

            public bool Equals(T x, T y)
            {
                // Two nulls are equal and a null never equals a non-null. The key selector runs
                // only when both items are present.
                if (x == null || y == null)
                    return x == null && y == null;
                return _keyComparer.Equals(_keySelector(x), _keySelector(y));
            }

            public int GetHashCode(T obj)
            {
                var key = _keySelector(obj);
                // A null key hashes to 0.
                return key == null ? 0 : _keyComparer.GetHashCode(key);
            }
        }
    }
}
