using System.Collections.Generic;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.VaultItems;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Moves data out of a legacy vault, which must be unlocked before any extraction.
    /// </summary>
    public interface IVaultMigrationService
    {
        /// <summary>
        /// Check if legacy vault exists
        /// </summary>
        /// <returns>Does legacy vault exist?</returns>
        bool LegacyVaultExists();

        /// <summary>
        /// Unlock legacy vault
        /// </summary>
        /// <returns>Whether or not legacy vault was unlocked</returns>
        Result UnlockLegacyVault(DisposableString password);

        /// <summary>
        /// Extract vaults from legacy vault DB
        /// </summary>
        /// <returns>List of extracted vaults</returns>
        Result<List<Vault>> ExtractVaults();

        /// <summary>
        /// Extract vault items from legacy DB
        /// </summary>
        /// <returns>List of extracted vault items</returns>
        Result<List<VaultItem>> ExtractVaultItems();

        /// <summary>
        /// Extract api vault items from legacy DB
        /// </summary>
        /// <returns>List of extracted api vault items</returns>
        Result<List<ApiVaultItem>> ExtractApiVaultItems();

        /// <summary>
        /// Extract pending deletes from legacy DB
        /// </summary>
        /// <returns>List of extracted pending deletes</returns>
        Result<List<PendingDelete>> ExtractPendingDeletes();

        /// <summary>
        /// Clean up after migration
        /// </summary>
        void FinishMigration();
    }
}
