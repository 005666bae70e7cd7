/*
 * Reads data out of a legacy vault store through an IVaultInternal that the supplied factory
 * creates on first use. The expected sequence is to check LegacyVaultExists, unlock, extract
 * vaults, items, API items and pending deletes, then call FinishMigration to dispose of the store.
 * API items that share a Uuid are split apart by giving all but one of them a fresh Uuid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.NetFramework
{
    public class VaultMigrationService : IVaultMigrationService
    {
        private Func<IVaultInternal> LegacyVaultServiceInitializer { get; }

        private IVaultInternal _legacyVaultService;

        private IVaultInternal LegacyVaultService
        {
            // The factory runs only when the cached instance is null, so a call after
            // FinishMigration creates a new store.
            get => _legacyVaultService ?? (_legacyVaultService = LegacyVaultServiceInitializer());
            set => _legacyVaultService = value;
        }

        public VaultMigrationService(Func<IVaultInternal> legacyVaultServiceInitializer)
        {
            LegacyVaultServiceInitializer = legacyVaultServiceInitializer;
        }

        public bool LegacyVaultExists()
        {
            return LegacyVaultService.DatabaseExists();
        }

        public Result UnlockLegacyVault(DisposableString password)
        {
            return LegacyVaultService.UnlockVault(password);
        }

        public Result<List<Vault>> ExtractVaults()
        {
            return LegacyVaultService.GetVaults();
        }

        public Result<List<VaultItem>> ExtractVaultItems()
        {
            return LegacyVaultService.GetVaultItems();
        }

        public Result<List<ApiVaultItem>> ExtractApiVaultItems()
        {
            var legacyVaultItems = LegacyVaultService.GetApiVaultItems();

            if (!legacyVaultItems.IsSuccess)
            {
                // A failed read is passed back unchanged.
                return legacyVaultItems;
            }

            var itemDictionary = new Dictionary<string, List<ApiVaultItem>>();
            foreach (var item in legacyVaultItems.Value)
            {
                if (itemDictionary.TryGetValue(item.Uuid, out var items))
                {
                    items.Add(item);
                }
                else
                {
                    itemDictionary[item.Uuid] = new List<ApiVaultItem> { item };
                }
            }

            var itemsWithDuplicates = itemDictionary.Where(x => x.Value.Count > 1).Select(x => x.Value).ToList();
            if (itemsWithDuplicates.Count == 0)
            {
                // With no shared Uuids the original list is returned as it came.
                return legacyVaultItems;
            }

            foreach (var collectionList in itemsWithDuplicates)
            {
                // Sorts synced items newest first and puts unsynced items last, so synced at day
                // 5, unsynced, synced at day 9 becomes day 9, day 5, unsynced.
                collectionList.Sort(SyncDateComparison);

                // An unsynced first item means none in the group is synced, so all get new Uuids;
                // otherwise the newest synced item keeps its Uuid.
                var index = collectionList.First().DateSynced == null ? 0 : 1;

                for (; index < collectionList.Count; index++)
                {
                    collectionList[index] = UpdateUuid(collectionList[index]);
                }
            }

            var singleItems = itemDictionary.Where(x => x.Value.Count == 1).Select(x => x.Value);

            // Renamed groups come before single items, so the input order is not kept.
            return itemsWithDuplicates.Concat(singleItems).SelectMany(x => x).ToList().WrapResult();
        }

        private int SyncDateComparison(ApiVaultItem x, ApiVaultItem y)
        {
            // Returning 1 for a null x with a dated y places unsynced items after synced ones.
            if (x.DateSynced == null)
            {
                return y.DateSynced == null ? 0 : 1;
            }

            if (y.DateSynced == null)
            {
                return -1;
            }

            return y.DateSynced.Value.CompareTo(x.DateSynced.Value);
        }

        private ApiVaultItem UpdateUuid(ApiVaultItem item)
        {
            if (item.DateSynced != null)
            {
                // Synced copies carry the old Uuid in the fourth argument, unsynced copies carry
                // null, and both lose their sync date.
                return new ApiVaultItem(Guid.NewGuid().ToString(), item.VaultUuid, item.ItemUuid, item.Uuid, item.KeyGenerator, null, item.Metadata, item.Content);
            }

            return new ApiVaultItem(Guid.NewGuid().ToString(), item.VaultUuid, item.ItemUuid, null, item.KeyGenerator, null, item.Metadata, item.Content);
        }

        public Result<List<PendingDelete>> ExtractPendingDeletes()
        {
            return LegacyVaultService.GetPendingDeletes();
        }

        public void FinishMigration()
        {
            (LegacyVaultService as IDisposable)?.Dispose();
            // Clearing the cache stops later calls from using the disposed instance.
            LegacyVaultService = null;
        }
    }
}
