/*
 * Sorts display entries that hold ranked vault items by relevance, passing the whole
 * RankedVaultItem to MostRelevantComparer so its rank is used.
 */
using System.Collections.Generic;
using ObroRia.Models.Control;

namespace ObroRia.Models.VaultItems.Comparers.DisplayDataItemRanked
{
    public class DisplayDataMostRelevantRankedComparer<T> : IComparer<ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem>>
    {
        private readonly MostRelevantComparer _comparer;

        public DisplayDataMostRelevantRankedComparer()
        {
            _comparer = new MostRelevantComparer();
        }

        public int Compare(ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> x, ObroRia.Models.Control.DisplayDataItem<T, RankedVaultItem> y)
        {
            // A null entry or DataItem goes first. Checking x first makes two missing entries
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
