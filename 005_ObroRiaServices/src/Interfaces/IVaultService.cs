using System;
using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Vault lifecycle, locking and item storage, with events reporting each change.
    /// </summary>
    public interface IVaultService
    {
        event EventHandler<EventArgs> VaultLocked;

        event EventHandler<EventArgs> VaultUnlocked;

        event EventHandler<EventArgs> VaultContentsChanged;

        event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;

        /// <summary>
        /// Adds a new vault to the vault list.
        /// </summary>
        /// <param name="name">Name of vault.</param>
        /// <returns>Result of the operation.</returns>
        Result<Vault> CreateVault(string name);

        /// <summary>
        /// Extracts all the vaults.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        Result<List<Vault>> GetVaults();

        /// <summary>
        /// Validates a vault pass and unlocks the vault database.
        /// </summary>
        /// <param name="vaultPass">Vault pass of vault.</param>
        /// <returns>Result of the operation.</returns>
        Result UnlockVault(DisposableString vaultPass);

        /// <summary>
        /// Locks the vault, if any.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        Result LockVault();

        /// <summary>
        /// Gets the vault status.
        /// </summary>
        /// <returns>The vault status.</returns>
        VaultStatus GetVaultStatus();

        /// <summary>
        /// Resets the vault inactivity timeout timer.
        /// </summary>
        void ResetVaultTimeout();

        /// <summary>
        /// Extracts a vault item with a given UUID.
        /// </summary>
        /// <param name="uuid">UUID of vault item.</param>
        /// <returns>Result of the operation.</returns>
        Result<VaultItem> GetVaultItem(string uuid);

        /// <summary>
        /// Inserts a new vault item into the database.
        /// </summary>
        /// <param name="item">Vault item to be inserted.</param>
        /// <returns>Result of the operation.</returns>
        Result InsertVaultItem(VaultItem item);

        /// <summary>
        /// Insterts a list of vault items into the db.
        /// </summary>
        /// <param name="items">List of vault items to be inserted.</param>
        /// <returns>Result of the operation.</returns>
        Result BulkInsertVaultItem(List<VaultItem> items);

        /// <summary>
        /// Updates an existing vault item.
        /// </summary>
        /// <param name="newItem">Vault item with the updated data.</param>
        /// <param name="oldItem">Vault item to be replaced.</param>
        /// <returns>Result of the operation.</returns>
        Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem);

        /// <summary>
        /// The dateFilledUpdate flag indicates that the update changes the date the item was
        /// filled.
        /// </summary>
        Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem, bool dateFilledUpdate);

        /// <summary>
        /// Sets an existing vault item to "trashed".
        /// </summary>
        /// <param name="item">Vault item to be updated.</param>
        /// <returns>Result of the operation.</returns>
        Result<VaultItem> TrashVaultItem(VaultItem item);

        /// <summary>
        /// Restores an existing vault item to "un-trash" it.
        /// </summary>
        /// <param name="item">Vault item to be updated.</param>
        /// <returns>Result of the operation.</returns>
        Result<VaultItem> RestoreVaultItem(VaultItem item);

        /// <summary>
        /// Permanently deletes an existing vault item from the vault DB.
        /// </summary>
        /// <param name="item">Vault item to be deleted.</param>
        /// <returns>Result of the operation.</returns>
        Result DeleteVaultItem(VaultItem item);

        /// <summary>
        /// Trash a given list of vault items.
        /// </summary>
        /// <param name="items">List of vault items to be updated.</param>
        /// <returns>Result of the operation.</returns>
        Result BulkTrashVaultItem(List<VaultItem> items);

        /// <summary>
        /// Restore a given list of vault items.
        /// </summary>
        /// <param name="items">List of vault items to be updated.</param>
        /// <returns>Result of the operation.</returns>
        Result BulkRestoreVaultItem(List<VaultItem> items);

        /// <summary>
        /// Permanently deletes a given list of vault items.
        /// </summary>
        /// <param name="items">List of vault items to be deleted.</param>
        /// <returns>Result of the operation.</returns>
        Result BulkDeleteVaultItem(List<VaultItem> items);

        /// <summary>
        /// Creates a new DB.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        Result CreateDB();

        /// <summary>
        /// Delete current DB.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        Result DeleteDB();

        /// <summary>
        /// Checks the last sync date of the database.
        /// </summary>
        /// <returns>The last sync date.</returns>
        Result<DateTime> GetLastSyncDate();

        /// <summary>
        /// Updates the last sync date of the database.
        /// </summary>
        /// <returns>Result of the operation.</returns>
        Result UpdateSyncDate();

        /// <summary>
        /// Reset the inactivity timer of the connected vault.
        /// </summary>
        void ResetInactivityTimer();
    }
}
