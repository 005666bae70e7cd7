using ObroRia.Common;
using ObroRia.Models.VaultItems;
using System.Collections.Generic;

namespace ObroRia.Services.Interfaces
{
    public interface ISearchService
    {
        /// <summary>
        /// Searches for a given query string across the vault, and stores matching vault items
        /// according to priority.
        /// </summary>
        /// <param name="query">The query to be searched for.</param>
        /// <param name="type">Optionally search for specific VaultItemType.</param>
        /// <param name="trashed">Whether or not query should be done on the trash vault.</param>
        /// <returns>Result of the query.</returns>
        Result<List<RankedVaultItem>> Search(string query, VaultItemType type = null, bool trashed = false);

        /// <summary>
        /// Calculates the match weight of a given vaultitem according to a query string.
        /// </summary>
        /// <param name="v">The vault item to search through.</param>
        /// <param name="query">The query to be searched for.</param>
        /// <param name="type">Optional vault item type filter for the search.</param>
        /// <param name="trashed">Optional filter for whether or not search is on trash.</param>
        int Matches(VaultItem v, string query, VaultItemType type = null, bool trashed = false);

    }
}
