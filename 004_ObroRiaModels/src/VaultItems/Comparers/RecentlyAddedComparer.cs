/*
 * Sorts vault items newest-created first, with ascending alphabetical order breaking ties between
 * equal creation times.
 */
using System;
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.Comparers
{
    public class RecentlyAddedComparer : IComparer<VaultItem>
    {
        private readonly AlphabeticalAscendingComparer _alphabeticComparer;

        public RecentlyAddedComparer()
        {
            _alphabeticComparer = new AlphabeticalAscendingComparer();
        }

        public int Compare(VaultItem x, VaultItem y)
        {
            // Because x is checked before y, a missing item or creation date on x puts x ahead of
            // y.
            if (x == null || x.Metadata.DateCreated == null)
            {
                return -1;
            }
            if (y == null || y.Metadata.DateCreated == null)
            {
                return 1;
            }

            // The arguments are swapped so that later dates sort earlier: if x was created after
            // y, the result is negative.
            var comparison = DateTime.Compare(y.Metadata.DateCreated, x.Metadata.DateCreated);
            if (comparison == 0)
            {
                // Used only when the creation times are identical.
                comparison = _alphabeticComparer.Compare(x, y);
            }

            return comparison;
        }
    }
}
