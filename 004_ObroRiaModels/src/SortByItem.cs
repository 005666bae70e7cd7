/*
 * Pairs a display name with the VaultItemSortType it selects, so it can serve as one sort option.
 */
using ObroRia.Models.VaultItems.Comparers;

namespace ObroRia.Models
{
    public class SortByItem
    {
        public string Name { get; }
        public VaultItemSortType Type { get; }

        public SortByItem(string name, VaultItemSortType type)
        {
            Name = name;
            Type = type;
        }
    }
}
