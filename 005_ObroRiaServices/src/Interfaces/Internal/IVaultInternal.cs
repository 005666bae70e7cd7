/*
 * Extends IVaultService with storage-level operations on vaults, vault items, pending deletes, the
 * Psl checksum and the domain whitelist. Most methods report through Result or Result<T>, while
 * DatabaseExists returns a plain bool.
 */
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;
using System;
using System.Collections.Generic;

namespace ObroRia.Services.Interfaces.Internal
{
    public interface IVaultInternal : IVaultService
    {
        Result<Vault> UpdateOrInsertVault(Vault vault);
        /// <summary>
        /// Yields a dictionary keyed by item UUID, holding a bool per entry.
        /// </summary>
        Result<Dictionary<string, bool>> GetVaultItemUuidsForVault(Vault vault);
        Result<List<PendingDelete>> GetPendingDeletes();
        Result DeleteFromPendingDelete(string uuid, string vaultUuid);
        Result DeleteVaultItemFromUuid(string uuid, string vaultUuid);
        /// <summary>
        /// Receives both the item and its old UUID, so the stored record can be matched under
        /// either.
        /// </summary>
        Result UpdateVaultItemSyncDate(ApiVaultItem item, string oldUuid);
        Result InsertApiVaultItem(ApiVaultItem item);
        Result<ApiVaultItem> GetApiVaultItem(string uuid);
        Result<List<VaultItem>> GetVaultItems();
        Result<List<ApiVaultItem>> GetApiVaultItems();
        Result<List<ApiVaultItem>> GetUnsyncedVaultItems();
        Result BulkInsertPendingDeletes(List<PendingDelete> pendingDeletes);
        bool DatabaseExists();
        Result<string> GetPslChecksum();
        Result<DateTime> GetPslLastModified();
        Result<Domains> GetDomainWhitelist();
        Result UpdatePslChecksum(string checksum);
        Result UpdateDomainWhitelist(Domains whitelist);
        Result DeletePslChecksum();
        Result DeleteDomainWhitelist();
    }
}
