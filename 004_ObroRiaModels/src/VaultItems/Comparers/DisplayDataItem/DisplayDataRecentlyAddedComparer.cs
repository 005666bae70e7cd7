/*
 * Sorts display entries by their vault item's last update time, newest first, through
 * RecentlyUpdatedComparer.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItem
{
    public class DisplayDataRecentlyAddedComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, VaultItem>>
    {
        private readonly RecentlyUpdatedComparer _comparer;

        public DisplayDataRecentlyAddedComparer()
        {
            _comparer = new RecentlyUpdatedComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, VaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, VaultItem> y)
        {
            // Missing entries go first. Because x is tested first, two missing entries give -1
            // rather than 0.
            if (x?.DataItem == null)
            {
                return -1;
            }

            if (y?.DataItem == null)
            {
                return 1;
            }

            return _comparer.Compare(x?.DataItem, y?.DataItem);
        }
    }
}
