using System.Collections.Generic;

namespace ObroRia.ViewModels.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Binary search of a list sorted by comparer, like List&lt;T&gt;.BinarySearch: the index of
        /// an equal item, or the bitwise complement of the index where the item would be inserted.
        /// </summary>
        public static int BinarySearch<T>(this IList<T> list, T item, IComparer<T> comparer)
        {
            var low = 0;
            var high = list.Count - 1;
            while (low <= high)
            {
                var middle = low + (high - low) / 2;
                var order = comparer.Compare(list[middle], item);
                if (order == 0)
                {
                    return middle;
                }

                if (order < 0)
                {
                    low = middle + 1;
                }
                else
                {
                    high = middle - 1;
                }
            }

            return ~low;
        }
    }
}
