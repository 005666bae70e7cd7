/*
 * Six vault item sort orders, each a distinct value from 0 through 5, with no aliases.
 */
namespace ObroRia.Models.VaultItems.Comparers
{
    public enum VaultItemSortType
    {
        AlphabeticalAscending,
        AlphabeticalDescending,
        RecentlyUpdated,
        RecentlyFilled,
        MostRelevant,
        RecentlyAdded
    }
}
