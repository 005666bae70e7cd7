/*
 * Sorts display entries that hold ranked vault items by the name of the wrapped item, ascending,
 * ignoring rank entirely.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItemRanked
{
    public class DisplayDataAlphabeticalAscendingRankedComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem>>
    {
        private readonly AlphabeticalAscendingComparer _ascendingComparer;

        public DisplayDataAlphabeticalAscendingRankedComparer()
        {
            _ascendingComparer = new AlphabeticalAscendingComparer();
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

            // Item is unwrapped because AlphabeticalAscendingComparer compares VaultItem. A null
            // Item reaches it as null, is treated there as an empty name, and sorts last.
            return _ascendingComparer.Compare(x?.DataItem.Item, y?.DataItem.Item);
        }
    }
}
