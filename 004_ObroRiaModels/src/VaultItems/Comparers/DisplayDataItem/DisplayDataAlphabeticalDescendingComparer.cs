/*
 * Sorts display entries by the name of their vault item, descending, by handing the items to
 * AlphabeticalDescendingComparer.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItem
{
    public class DisplayDataAlphabeticalDescendingComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, VaultItem>>
    {
        private readonly AlphabeticalDescendingComparer _comparer;

        public DisplayDataAlphabeticalDescendingComparer()
        {
            _comparer = new AlphabeticalDescendingComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, VaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, VaultItem> y)
        {
            // Missing entries still sort first because these checks run outside the wrapped
            // comparer's negation. Inside that comparer, empty names go last.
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
