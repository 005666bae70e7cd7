/*
 * Sorts display entries by when their vault item was last filled, through RecentlyFilledComparer.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItem
{
    public class DisplayDataRecentlyFilledComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, VaultItem>>
    {
        private readonly RecentlyFilledComparer _comparer;

        public DisplayDataRecentlyFilledComparer()
        {
            _comparer = new RecentlyFilledComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, VaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, VaultItem> y)
        {
            // These null checks matter because RecentlyFilledComparer reads x.Metadata and
            // y.Metadata without testing for null.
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
