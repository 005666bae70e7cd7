/*
 * Describes a list query: the search text, an item type filter, and a flag for querying trashed
 * items.
 */
using ObroRia.Models.VaultItems.Comparers;

namespace ObroRia.Models.VaultItems
{
    public class VaultItemQuery
    {
        public string SearchText { get; }
        public VaultItemType FilterType { get; }
        public bool QueryTrashed { get; }

        /// <summary>
        /// The default query has empty search text, a null type filter and QueryTrashed set to
        /// false. VaultItem.Matches scores an empty query as 1.
        /// </summary>
        public VaultItemQuery() : this(string.Empty, null, false) { }

        public VaultItemQuery(string searchText, VaultItemType filterType, bool queryTrashed)
        {
            SearchText = searchText;
            FilterType = filterType;
            QueryTrashed = queryTrashed;
        }
    }
}
