/*
 * Declares the asynchronous contract for a vault store. It covers creating and listing vaults;
 * reading, inserting, updating, trashing and deleting vault items; locking and unlocking; managing
 * the backing database; and tracking the last sync date. Four events let callers observe lock
 * state, content changes and identifier changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface IVaultServiceAsync
    {
        event EventHandler VaultLocked;
        event EventHandler VaultUnlocked;
        event EventHandler VaultContentsChanged;
        /// <summary>
        /// Unlike the other three events, this one carries a typed argument.
        /// </summary>
        event EventHandler<UuidChangedEventArgs> UuidChanged;

        Task<Result<Vault>> CreateVaultAsync(string name);
        Task<Result<List<Vault>>> GetVaultsAsync();
        Task<Result<VaultItem>> GetVaultItemAsync(string uuid);
        Task<Result<List<VaultItem>>> GetVaultItemsAsync();
        Task<Result<VaultItem>> InsertVaultItemIfNotPresentAsync(VaultItem item);
        Task<Result<List<VaultItem>>> GetSyncedVaultItemsAsync();
        Task<Result<List<VaultItem>>> GetTrashedItemsAsync();
        Task<Result> UnlockVaultAsync(DisposableString vaultPass);
        Task<Result> LockVaultAsync();
        Task<Result> ResetVaultTimeoutAsync();
        /// <summary>
        /// This is the only method that returns a bare value rather than a Result wrapper.
        /// </summary>
        Task<VaultStatus> GetVaultStatusAsync();
        Task<Result<VaultItem>> UpdateVaultItemAsync(VaultItem newItem, VaultItem oldItem, bool notifyChange);
        Task<Result<VaultItem>> TrashVaultItemAsync(VaultItem item, bool notifyChange);
        Task<Result> DeleteVaultItemAsync(VaultItem item, bool notifyChange);

        Task<Result> CreateDBAsync();
        Task<Result> DeleteDBAsync();

        Task<Result<DateTime>> GetLastSyncDateAsync();
        Task<Result> UpdateSyncDateAsync();
    }
}
