/*
 * Sorts display entries that hold ranked vault items by the name of the wrapped item, descending,
 * ignoring rank entirely.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItemRanked
{
    public class DisplayDataAlphabeticalDescendingRankedComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem>>
    {
        private readonly AlphabeticalDescendingComparer _comparer;

        public DisplayDataAlphabeticalDescendingRankedComparer()
        {
            _comparer = new AlphabeticalDescendingComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> y)
        {
            if (x?.DataItem == null)
            {
                return -1;
            }

            if (y?.DataItem == null)
            {
                return 1;
            }

            // Only the wrapped items' names matter here. Null items still go last because the
            // wrapped comparer handles them before negating.
            return _comparer.Compare(x?.DataItem.Item, y?.DataItem.Item);
        }
    }
}
