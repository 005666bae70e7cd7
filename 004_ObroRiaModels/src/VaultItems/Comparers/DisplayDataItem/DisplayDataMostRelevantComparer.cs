/*
 * Sorts display entries that carry a RankedVaultItem by relevance, passing the ranked item itself
 * to MostRelevantComparer.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItem
{
    public class DisplayDataMostRelevantComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem>>
    {
        private readonly MostRelevantComparer _comparer;

        public DisplayDataMostRelevantComparer()
        {
            _comparer = new MostRelevantComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> y)
        {
            // A null entry or DataItem goes first. Because x is tested first, two missing entries
            // compare as -1.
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
