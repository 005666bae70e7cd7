/*
 * Orders vault items by update time, newest first. Items with equal times are ordered by name
 * through AlphabeticalAscendingComparer.
 */
using System;
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.Comparers
{
    public class RecentlyUpdatedComparer : IComparer<VaultItem>
    {
        private readonly AlphabeticalAscendingComparer _alphabeticComparer;

        public RecentlyUpdatedComparer()
        {
            _alphabeticComparer = new AlphabeticalAscendingComparer();
        }

        public int Compare(VaultItem x, VaultItem y)
        {
            // DateUpdated is a plain DateTime, so this test is true only when x itself is null. A
            // null x sorts first, and two nulls give -1.
            if (x?.Metadata.DateUpdated == null)
            {
                return -1;
            }

            if (y?.Metadata.DateUpdated == null)
            {
                return 1;
            }

            // Example: if x was updated later than y, the result is -1 and x is placed first.
            int sortValue = DateTime.Compare(y.Metadata.DateUpdated, x.Metadata.DateUpdated);
            if (sortValue == 0)
            {
                sortValue = _alphabeticComparer.Compare(x, y);
            }

            return sortValue;
        }
    }
}
