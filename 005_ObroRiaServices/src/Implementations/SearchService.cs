/*
 * Ranks vault items against a text query, filtered by trashed state and an optional item type. The
 * item list is cached from the vault service on first use, dropped when the vault locks and
 * refetched whenever an item changes. A null list, from a failed fetch, makes Search fail with
 * Locked. Each rank comes from the private Matches, which applies the filters and then hands the
 * lowercased query and its URL-like comma-separated parts to the item's own Matches together with
 * HostResolver.MatchesHost.
 */
using ObroRia.Common;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace ObroRia.Services.Implementations
{
    internal class SearchService : ISearchService
    {
        private List<VaultItem> _vaultItems;

        private IVaultInternal VaultService { get; set; }
        private IHostResolverService HostResolver { get; set; }

        private List<VaultItem> VaultItems
        {
            get
            {

                if (_vaultItems == null)
                {
                    _vaultItems = GetVaultItems();
                }
                return _vaultItems;
            }
            set { _vaultItems = value; }
        }


        public SearchService(IVaultInternal vaultService, IHostResolverService hostResolver)
        {
            VaultService = vaultService;
            HostResolver = hostResolver;

            VaultService.VaultLocked += VaultService_VaultLocked;
            VaultService.VaultItemChanged += VaultService_VaultItemChanged;
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            // With the cache dropped, the next access refetches; while the vault stays locked that
            // fetch returns null and Search reports Locked.
            VaultItems = null;
        }

        private void VaultService_VaultItemChanged(object sender, VaultItemChangedEventArgs e)
        {
            VaultItems = GetVaultItems();
        }

        private List<VaultItem> GetVaultItems()
        {
            var vaultItemsResult = VaultService.GetVaultItems();
            if (vaultItemsResult.IsSuccess)
            {
                return vaultItemsResult.Value;
            }
            return null;
        }


        public Result<List<RankedVaultItem>> Search(string query, VaultItemType type = null, bool trashed = false)
        {
            query = query?.ToLower();

            var hostQueries = GetHostQueries(query);

            if (VaultItems == null)
            {
                return Result<List<RankedVaultItem>>.Failure(ErrorType.Locked);
            }

            var rankedItems = VaultItems.Select(vaultItem => new RankedVaultItem(vaultItem, Matches(vaultItem, query, hostQueries, type, trashed)));

            // Items ranked 0 are left out; the rest keep the order of the cached list.
            return Result<List<RankedVaultItem>>.Success(rankedItems.Where(rankedItem => rankedItem.Rank > 0).ToList());
        }

        public int Matches(VaultItem v, string query, VaultItemType type = null, bool trashed = false)
        {
            // Unlike Search, the host queries here are built from the query as passed in, not from
            // its lowercased form.
            return Matches(v, query?.ToLower(), GetHostQueries(query), type, trashed);
        }

        private int Matches(VaultItem v, string query, List<string> hostQueries, VaultItemType type, bool trashed)
        {
            // Must match parameters
            if (v.Metadata.IsTrashed != trashed)
            {
                return 0;
            }

            if (type != null)
            {
                if (type != v.Metadata?.Type)
                {
                    return 0;
                }
            }

            // An empty query gives rank 1 to every item that passes the filters; a null query is
            // not equal to string.Empty and goes on to the item's own matching.
            if (query == string.Empty)
            {
                return 1;
            }

            return v.Matches(query, hostQueries, HostResolver.MatchesHost);
        }

        private List<string> GetHostQueries(string query)
        {
            if (query == null)
            {
                return null;
            }

            // For example "a,,b" splits into "a", "" and "b"; the empty part is dropped and the
            // others are kept only if HostResolver.IsValidUrl accepts them. Parts are not trimmed.
            return query.Split(',').Where(q => !string.IsNullOrEmpty(q) && HostResolver.IsValidUrl(q)).ToList();
        }

    }
}
