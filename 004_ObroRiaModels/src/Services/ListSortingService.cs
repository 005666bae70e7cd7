using ObroRia.Models.VaultItems.Comparers;

namespace ObroRia.Models.Services
{
    /// <summary>
    /// A sort option of the item list, as the list's sort menu shows it.
    /// </summary>
    public class ListSortingService : SortByItem
    {
        public string SortByString => Name;

        public ListSortingService(string name, VaultItemSortType type) : base(name, type)
        {
        }
    }
}
