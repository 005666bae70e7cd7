using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.HostResolver;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;
using ObroRia.Services.Extensions;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// The vault file of earlier versions ("vault.db" in the app data folder), which
    /// UwpVaultService moves into its own file on the first unlock through VaultMigrationService.
    /// It has the same tables and is keyed with the same stored database key, so this class only
    /// opens it and reads its vaults, items and pending deletes; every other operation belongs to
    /// UwpVaultService and throws NotSupportedException here.
    /// </summary>
    public class VaultService : IVaultInternal, IDisposable
    {
        private const string DatabasePasswordKey = "vault_database_key";

        public event EventHandler<EventArgs> VaultLocked;
        public event EventHandler<EventArgs> VaultUnlocked;
        public event EventHandler<EventArgs> VaultContentsChanged;
        public event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;

        private IPersistenceService PersistenceService { get; }
        private IEncryptionService EncryptionService { get; }
        private IVaultItemService VaultItemService { get; }
        private IAccountInfoService AccountInfoService { get; }
        private IAppConfiguration AppConfiguration { get; }
        private ILoggerService Logger { get; }

        private SqliteConnection DatabaseConnection { get; set; }

        private string DBPath => Path.Combine(AppConfiguration.AppDataPath, "vault.db");

        public VaultService(IPersistenceService persistenceService, IEncryptionService encryptionService, IVaultItemService vaultItemService,
            IAccountInfoService accountInfoService, IAppConfiguration appConfiguration, ISettingsService settingsService, ILoggerService logger)
        {
            PersistenceService = persistenceService;
            EncryptionService = encryptionService;
            VaultItemService = vaultItemService;
            AccountInfoService = accountInfoService;
            AppConfiguration = appConfiguration;
            Logger = logger;
        }

        public bool DatabaseExists()
        {
            return File.Exists(DBPath);
        }

        /// <summary>
        /// Opens the file with the stored database key, starting the encryption with the password
        /// first unless it is running already.
        /// </summary>
        public Result UnlockVault(DisposableString vaultPass)
        {
            if (!DatabaseExists())
            {
                return Result.Failure(ErrorType.NotFound);
            }

            if (!EncryptionService.CheckInitialised().IsSuccess)
            {
                var init = EncryptionService.InitEncryption(AccountInfoService.GetKeyRing(), vaultPass, AccountInfoService.GetNewDeviceKey());
                if (!init.IsSuccess)
                {
                    return init;
                }
            }

            var encryptedKey = PersistenceService.GetObject<EncryptedData>(DatabasePasswordKey);
            var key = encryptedKey.IsSuccess ? EncryptionService.DecryptString(encryptedKey.Value, "") : null;
            if (key == null || !key.IsSuccess)
            {
                return Result.Failure(ErrorType.Database, ErrorSubType.DATABASE_PASSWORD_NOT_FOUND);
            }

            try
            {
                SQLitePCL.Batteries.Init();
                // Keyed by the connection: SQLite3MC reads the file for any statement run before the key.
                var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = DBPath, Mode = SqliteOpenMode.ReadOnly, Pooling = false, Password = key.Value }.ToString());
                connection.Open();

                DatabaseConnection?.Dispose();
                DatabaseConnection = connection;
            }
            catch (SqliteException e)
            {
                Logger.Log(e);
                return Result.Failure(ErrorType.Database);
            }

            Logger.Log("VaultService: legacy vault opened");
            return Result.Success();
        }

        public Result LockVault()
        {
            Dispose();
            return Result.Success();
        }

        public VaultStatus GetVaultStatus()
        {
            return DatabaseConnection != null ? VaultStatus.Unlocked : VaultStatus.Locked;
        }

        public Result<List<Vault>> GetVaults()
        {
            return Select("SELECT uuid, name, date_synced FROM vaults",
                reader => new Vault(reader.GetString(0), reader.GetNullableString(1), ParseDate(reader.GetNullableString(2))));
        }

        /// <summary>
        /// Rows that can't be decrypted into items are left out.
        /// </summary>
        public Result<List<VaultItem>> GetVaultItems()
        {
            var items = GetApiVaultItems();
            if (!items.IsSuccess)
            {
                return Result<List<VaultItem>>.Failure(items.Error);
            }

            var result = new List<VaultItem>();
            foreach (var item in items.Value)
            {
                var vaultItem = VaultItemService.InstantiateVaultItem(item);
                if (vaultItem != null)
                {
                    result.Add(vaultItem);
                }
            }

            return result.WrapResult();
        }

        public Result<List<ApiVaultItem>> GetApiVaultItems()
        {
            return Select("SELECT uuid, vault_uuid, item_uuid, previous_uuid, key_generator, date_synced, metadata, content FROM vault_items",
                reader => new ApiVaultItem(reader.GetString(0), reader.GetString(1), reader.GetNullableString(2), reader.GetNullableString(3),
                    reader.GetString(4), ParseDate(reader.GetNullableString(5)), reader.GetNullableString(6), reader.GetNullableString(7)));
        }

        public Result<List<PendingDelete>> GetPendingDeletes()
        {
            return Select("SELECT uuid, vault_uuid FROM pending_deletes", reader => new PendingDelete(reader.GetString(0), reader.GetNullableString(1)));
        }

        public void Dispose()
        {
            DatabaseConnection?.Dispose();
            DatabaseConnection = null;
        }

        private Result<List<T>> Select<T>(string sql, Func<SqliteDataReader, T> read)
        {
            if (DatabaseConnection == null)
            {
                return Result<List<T>>.Failure(ErrorType.Locked);
            }

            try
            {
                var rows = new List<T>();
                using (var command = new SqliteCommand(sql, DatabaseConnection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        rows.Add(read(reader));
                    }
                }

                return rows.WrapResult();
            }
            catch (SqliteException e)
            {
                Logger.Log(e);
                return Result<List<T>>.Failure(ErrorType.Database);
            }
        }

        private static DateTime? ParseDate(string value)
        {
            return DateTime.TryParse(value, out var date) ? date : (DateTime?)null;
        }

        public Result<Vault> CreateVault(string name) => throw ReadOnly();
        public void ResetVaultTimeout() => throw ReadOnly();
        public Result<VaultItem> GetVaultItem(string uuid) => throw ReadOnly();
        public Result InsertVaultItem(VaultItem item) => throw ReadOnly();
        public Result BulkInsertVaultItem(List<VaultItem> items) => throw ReadOnly();
        public Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem) => throw ReadOnly();
        public Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem, bool dateFilledUpdate) => throw ReadOnly();
        public Result<VaultItem> TrashVaultItem(VaultItem item) => throw ReadOnly();
        public Result<VaultItem> RestoreVaultItem(VaultItem item) => throw ReadOnly();
        public Result DeleteVaultItem(VaultItem item) => throw ReadOnly();
        public Result BulkTrashVaultItem(List<VaultItem> items) => throw ReadOnly();
        public Result BulkRestoreVaultItem(List<VaultItem> items) => throw ReadOnly();
        public Result BulkDeleteVaultItem(List<VaultItem> items) => throw ReadOnly();
        public Result CreateDB() => throw ReadOnly();
        public Result DeleteDB() => throw ReadOnly();
        public Result<DateTime> GetLastSyncDate() => throw ReadOnly();
        public Result UpdateSyncDate() => throw ReadOnly();
        public void ResetInactivityTimer() => throw ReadOnly();
        public Result<Vault> UpdateOrInsertVault(Vault vault) => throw ReadOnly();
        public Result<Dictionary<string, bool>> GetVaultItemUuidsForVault(Vault vault) => throw ReadOnly();
        public Result DeleteFromPendingDelete(string uuid, string vaultUuid) => throw ReadOnly();
        public Result DeleteVaultItemFromUuid(string uuid, string vaultUuid) => throw ReadOnly();
        public Result UpdateVaultItemSyncDate(ApiVaultItem item, string oldUuid) => throw ReadOnly();
        public Result InsertApiVaultItem(ApiVaultItem item) => throw ReadOnly();
        public Result<ApiVaultItem> GetApiVaultItem(string uuid) => throw ReadOnly();
        public Result<List<ApiVaultItem>> GetUnsyncedVaultItems() => throw ReadOnly();
        public Result BulkInsertPendingDeletes(List<PendingDelete> pendingDeletes) => throw ReadOnly();
        public Result<string> GetPslChecksum() => throw ReadOnly();
        public Result<DateTime> GetPslLastModified() => throw ReadOnly();
        public Result<Domains> GetDomainWhitelist() => throw ReadOnly();
        public Result UpdatePslChecksum(string checksum) => throw ReadOnly();
        public Result UpdateDomainWhitelist(Domains whitelist) => throw ReadOnly();
        public Result DeletePslChecksum() => throw ReadOnly();
        public Result DeleteDomainWhitelist() => throw ReadOnly();

        private static NotSupportedException ReadOnly() => new NotSupportedException("The legacy vault is only read, for migration.");
    }
}
