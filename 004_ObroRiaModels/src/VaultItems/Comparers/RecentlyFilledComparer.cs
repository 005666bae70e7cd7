/*
 * Orders vault items by fill date, newest first, and puts items that were filled ahead of items
 * that never were. Items with no fill date, and items filled at the same instant, fall back to
 * RecentlyUpdatedComparer, which orders by update date and then by name.
 */
using System;
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.Comparers
{
    public class RecentlyFilledComparer : IComparer<VaultItem>
    {
        private readonly RecentlyUpdatedComparer _recentlyUpdatedComparer;

        public RecentlyFilledComparer()
        {
            _recentlyUpdatedComparer = new RecentlyUpdatedComparer();
        }

        public int Compare(VaultItem x, VaultItem y)
        {
            // When neither item was filled, the order comes entirely from update time and name.
            if (x.Metadata.DateFilled == null && y.Metadata.DateFilled == null)
            {
                return _recentlyUpdatedComparer.Compare(x, y);
            }

            if (y.Metadata.DateFilled == null)
            {
                return -1;
            }

            if (x.Metadata.DateFilled == null)
            {
                return 1;
            }

            DateTime xDate = (DateTime)x.Metadata.DateFilled;
            // y comes first in this call to get newest-first order. If x was filled later than y,
            // the result is negative and x is placed ahead.
            int sortValue = DateTime.Compare(y.Metadata.DateFilled.Value, xDate);

            if (sortValue == 0)
            {
                sortValue = _recentlyUpdatedComparer.Compare(x, y);
            }

            return sortValue;
        }
    }
}
