/*
 * Sorts display entries that hold ranked vault items by when the wrapped item was last filled,
 * ignoring rank.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItemRanked
{
    public class DisplayDataRecentlyFilledRankedComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem>>
    {
        private readonly RecentlyFilledComparer _comparer;

        public DisplayDataRecentlyFilledRankedComparer()
        {
            _comparer = new RecentlyFilledComparer();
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

            // Item is unwrapped because RecentlyFilledComparer takes VaultItem. Filled items come
            // before unfilled ones, with the newest fill first.
            return _comparer.Compare(x?.DataItem.Item, y?.DataItem.Item);
        }
    }
}
