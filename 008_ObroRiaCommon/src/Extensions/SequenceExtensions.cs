using System;
using System.Collections.Generic;

namespace ObroRia.Common.Extensions
{
    public static class SequenceExtensions
    {
        /// <summary>
        /// Cuts the text into pieces of size characters; the last piece may be shorter.
        /// "ABCDEFG".Chunk(3) gives "ABC", "DEF", "G".
        /// </summary>
        public static IEnumerable<string> Chunk(this string value, int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            for (int i = 0; i < (value ?? string.Empty).Length; i += size)
            {
                yield return value.Substring(i, Math.Min(size, value.Length - i));
            }
        }

        /// <summary>
        /// The items, followed by padding until there are at least count of them.
        /// </summary>
        public static IEnumerable<T> Pad<T>(this IEnumerable<T> items, int count, T padding)
        {
            int seen = 0;
            foreach (var item in items)
            {
                seen++;
                yield return item;
            }

            for (; seen < count; seen++)
            {
                yield return padding;
            }
        }

        /// <summary>
        /// Runs the action on each item with its index.
        /// </summary>
        public static void Each<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            int index = 0;
            foreach (var item in items)
            {
                action(item, index++);
            }
        }
    }
}
