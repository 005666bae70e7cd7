/*
 * Sorts display entries by the name of their vault item, ascending, by handing the items to
 * AlphabeticalAscendingComparer.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItem
{
    public class DisplayDataAlphabeticalAscendingComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, VaultItem>>
    {
        private readonly AlphabeticalAscendingComparer _ascendingComparer;

        public DisplayDataAlphabeticalAscendingComparer()
        {
            _ascendingComparer = new AlphabeticalAscendingComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, VaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, VaultItem> y)
        {
            // A null entry or DataItem sorts first. Because x is checked before y, two missing
            // entries give -1 rather than 0.
            if (x?.DataItem == null)
            {
                return -1;
            }

            if (y?.DataItem == null)
            {
                return 1;
            }

            return _ascendingComparer.Compare(x?.DataItem, y?.DataItem);
        }
    }
}
