using System.Collections.Generic;

namespace BaseTools.Core.Utility
{
    public static class ReadonlyListExtensions
    {
        /// <summary>
        /// Returns index of first occurence or -1 if not found
        /// </summary>
        public static int IndexOf<T>(this IReadOnlyList<T> list, T item)
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Static object.Equals handles null on either side and uses the element's own
                // Equals override.
                if (Equals(list[i], item))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
