/*
 * Orders ranked vault items by Rank, highest first, and breaks equal ranks by the item's name
 * through AlphabeticalAscendingComparer.
 */
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.Comparers
{
    public class MostRelevantComparer : IComparer<RankedVaultItem>
    {
        private readonly AlphabeticalAscendingComparer _alphabeticComparer;

        public MostRelevantComparer ()
        {
            _alphabeticComparer = new AlphabeticalAscendingComparer();
        }

        public int Compare(RankedVaultItem x, RankedVaultItem y)
        {
            // An item with a Rank of zero or less is placed before one with a positive rank. A
            // null side makes its lifted comparison false, so a null does not count as
            // non-positive. Example: ranks 0 and 4 give -1.
            if (x?.Rank <= 0 && !(y?.Rank <= 0))
            {
                return -1;
            }

            if (y?.Rank <= 0 && !(x?.Rank <= 0))
            {
                return 1;
            }

            // The arguments are swapped to get descending order. Ranks 5 and 3 give 3.CompareTo(5)
            // = -1, so the rank-5 item comes first.
            int sortValue = y.Rank.CompareTo(x.Rank);
            if (sortValue == 0)
            {
                sortValue = _alphabeticComparer.Compare(x.Item, y.Item);
            }

            return sortValue;
        }
    }
}
