/*
 * Stores the unlocked vault in a keyed SQLite file holding four tables: vaults, encrypted vault
 * items, pending deletes for sync, and a key/value general table. UnlockVault drives setup.
 * InitEncryption recovers the database password, then the file is migrated from a legacy vault,
 * verified and upgraded, or deleted and recreated, which leaves DatabaseConnection open. Most
 * public data methods first check that connection, since a null one reads as Locked, and run their
 * SQL under _connectionLock. LockVault closes the connection and wipes the keyring; the inactivity
 * timer and the encryption service's lock callback both call it. Change events are raised only
 * after the write they report has committed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.HostResolver;
using ObroRia.Models.Network;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;
using ObroRia.Services.Extensions;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Implements both service interfaces over a single connection. Dispose only closes that
    /// connection and leaves the inactivity timer and the keyring as they are.
    /// </summary>
    public class UwpVaultService : IVaultInternal, IVaultService, IDisposable
    {
        /// <summary>
        /// Table names used to build all SQL here. All is the exact set VerifyVaultStructure
        /// expects, so a table added to CreateTables but not listed here, or the reverse, makes
        /// every unlock treat the file as corrupt.
        /// </summary>
        internal static class Tables
        {
            public static string Vaults = "vaults";
            public static string VaultItems = "vault_items";
            public static string PendingDeletes = "pending_deletes";
            public static string General = "general";

            public static string[] All = {Vaults, VaultItems, PendingDeletes, General};
        }

        /// <summary>
        /// Keys of rows in the general table. date_synced is seeded by CreateTables and overwritten
        /// by UpdateSyncDate; the other two are written by the PSL checksum and domain whitelist
        /// setters.
        /// </summary>
        internal static class GeneralTableKeys
        {
            public static readonly string DateSynced = "date_synced";
            public static readonly string PslChecksum = "psl_checksum";
            public static readonly string DomainWhitelist = "domain_whitelist";
        }

        internal static class Columns
        {
            /// <summary>
            /// Vault rows store date_synced as text, written as "" when the vault has never synced.
            /// </summary>
            public static class Vaults
            {
                public static string Uuid = "uuid";
                public static string Name = "name";
                public static string DateSynced = "date_synced";

                public static string All = $"{Uuid},{Name},{DateSynced}";
            }

            /// <summary>
            /// The order in All fixes the reader indices used by every SELECT of this column list:
            /// 0 uuid, 1 vault_uuid, 2 item_uuid, 3 previous_uuid, 4 key_generator, 5 date_synced,
            /// 6 metadata, 7 content. The INSERT VALUES lists follow the same order, so reordering
            /// breaks both readers and writers.
            /// </summary>
            public static class VaultItems
            {
                public static string Uuid = "uuid";
                public static string VaultUuid = "vault_uuid";
                public static string ItemUuid = "item_uuid";
                public static string PreviousUuid = "previous_uuid";
                public static string KeyGenerator = "key_generator";
                public static string DateSynced = "date_synced";
                public static string Metadata = "metadata";
                public static string Content = "content";
                public static string All = $"{Uuid},{VaultUuid},{ItemUuid},{PreviousUuid},{KeyGenerator},{DateSynced},{Metadata},{Content}";
            }

            /// <summary>
            /// A pending delete pairs an item uuid with its vault uuid. uuid is the primary key, so
            /// a second entry for the same uuid fails to insert.
            /// </summary>
            public static class PendingDeletes
            {
                public static string Uuid = "uuid";
                public static string VaultUuid = "vault_uuid";
                public static string All = $"{Uuid},{VaultUuid}";
            }

            /// <summary>
            /// date_modified is restamped with the UTC write time by every InsertGeneralValue;
            /// GetPslLastModified reads it back.
            /// </summary>
            public static class General
            {
                public static string Key = "key";
                public static string Value = "value";
                public static string DateModified = "date_modified";
                public static string All = $"{Key},{Value},{DateModified}";
            }
        }

        /// <summary>
        /// VaultUnlocked is raised at the end of UnlockVault, after the timers start. VaultLocked
        /// is raised only after a successful keyring wipe.
        /// </summary>
        public event EventHandler<EventArgs> VaultLocked;
        public event EventHandler<EventArgs> VaultUnlocked;
        public event EventHandler<EventArgs> VaultContentsChanged;
        /// <summary>
        /// Carries Remove, New, Update, UpdateQuietly or Refresh arguments. Bulk operations send
        /// one Refresh instead of one event per item.
        /// </summary>
        public event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;

        /// <summary>
        /// Period of the idle-check loop, so locking can land up to ten seconds after VaultTimeout
        /// has elapsed. Example: with VaultTimeout 5 minutes and the last activity at t=0, the lock
        /// comes from a check between 300 and 310 seconds.
        /// </summary>
        private readonly TimeSpan INACTIVITY_CHECK_INTERVAL = new TimeSpan(0, 0, 10);

        /// <summary>
        /// From the calls below: AccountInfoService supplies the keyring and the new device key,
        /// and EncryptionService holds the keys and the keyring timeout. PersistenceService keeps
        /// the encrypted database password, and VaultItemService converts, encrypts and rebuilds
        /// items.
        /// </summary>
        private IAccountInfoService AccountInfoService { get; }
        private IVaultItemService VaultItemService { get; }
        private IEncryptionService EncryptionService { get; }
        private IPersistenceService PersistenceService { get; }
        private IAppConfiguration AppConfiguration { get; }
        private ISettingsService SettingsService { get; }
        private ILoggerService Logger { get; }
        /// <summary>
        /// DiagnosticService and MigrationService stay null under some constructors. Their uses go
        /// through ?. or a null check, and MigrateDatabase is reached only when MigrationService is
        /// set.
        /// </summary>
        private IDiagnosticService DiagnosticService { get; }
        private IVaultMigrationService MigrationService { get; }

        private static readonly int DATABASE_VERSION = 1;

        /// <summary>
        /// Held by CloseDatabaseConnection and around each data method's SQL. Closing therefore
        /// waits for a running query, and a query cannot have its connection disposed mid-command.
        /// </summary>
        private object _connectionLock = new object();

        private string DBFolderPath => AppConfiguration.AppDataPath;
        /// <summary>
        /// Plain key for the SQLite file: a fresh GUID string from CreateDB, or the value
        /// InitEncryption decrypts. LockVault clears it, and while it is null
        /// OpenDatabaseConnection returns null.
        /// </summary>
        private string DatabasePassword { get; set; }

        /// <summary>
        /// Lock state as seen by the data methods: it depends only on whether a connection is open.
        /// </summary>
        private VaultStatus VaultStatus => DatabaseConnection != null ? VaultStatus.Unlocked : VaultStatus.Locked;

        /// <summary>
        /// Persistence key under which CreateDB stores the encrypted database password and
        /// InitEncryption reads it back.
        /// </summary>
        internal string DatabasePasswordKey => "vault_database_key";
        // Unpooled, so closing the connection closes the keyed file (lock, DeleteDB then CreateDB).
        private string DatabaseConnectionString => "Filename=" + DBPath + ";Pooling=False;";

        /// <summary>
        /// Assigned only by OpenDatabaseConnection once keying succeeds, and cleared only by
        /// CloseDatabaseConnection.
        /// </summary>
        internal SqliteConnection DatabaseConnection { get; private set; }

        /// <summary>
        /// Idle time before locking. It is TimeSpan.Zero when the inactive-lock setting is off,
        /// which stops StartInactivityTimer from scheduling and sends 0 seconds to the keyring.
        /// </summary>
        internal TimeSpan VaultTimeout { get; set; }
        /// <summary>
        /// Token source for the pending ten-second delay. StartInactivityTimer replaces it and
        /// CancelInactivityTimer cancels it and sets it to null.
        /// </summary>
        private CancellationTokenSource InactivityCancellationTokenSource { get; set; }
        /// <summary>
        /// Set by ResetVaultTimeout and cleared at the start of each check cycle, so it means
        /// activity seen during the current cycle.
        /// </summary>
        private bool HasRecentActivity { get; set; }
        /// <summary>
        /// Idle time is measured from this value. Only the constructor and ResetVaultTimeout set
        /// it; unlocking does not.
        /// </summary>
        private DateTime LastActivityTime { get; set; }
        /// <summary>
        /// Uri.LocalPath turns the combined path into a local file path. DatabaseExists, DeleteDB,
        /// VerifyVaultStructure and the connection string all use this one file.
        /// </summary>
        internal string DBPath => new Uri(Path.Combine(DBFolderPath, "bear_brain")).LocalPath;

        /// <summary>
        /// Main constructor; the other overloads chain into it, so each of them subscribes to
        /// setting changes and registers HandleVaultLockCallback. VaultTimeout starts from the
        /// current settings, and LastActivityTime starts at construction, so the first idle
        /// measurement counts from here.
        /// </summary>
        public UwpVaultService(IPersistenceService persistenceService, IEncryptionService encryptionService,
            IVaultItemService vaultItemService, IAccountInfoService accountInfoService, IAppConfiguration appConfiguration, 
            ISettingsService settingsService, ILoggerService logger)
        {
            PersistenceService = persistenceService;
            EncryptionService = encryptionService;
            VaultItemService = vaultItemService;
            AccountInfoService = accountInfoService;
            AppConfiguration = appConfiguration;
            SettingsService = settingsService;
            Logger = logger;
            SettingsService.SettingChanged += SettingsServiceOnSettingChanged;
            EncryptionService.SetVaultLockCallback(HandleVaultLockCallback);

            VaultTimeout = SettingsService.InactiveLock ? SettingsService.InactiveLockTime : TimeSpan.Zero;
            LastActivityTime = DateTime.Now;
        }

        /// <summary>
        /// Adds diagnostics and migration. A null diagnostic service means SQLite errors go
        /// unreported, and a null migration service means UnlockVault never looks for a legacy
        /// vault.
        /// </summary>
        public UwpVaultService(IPersistenceService persistenceService, IEncryptionService encryptionService,
            IVaultItemService vaultItemService, IAccountInfoService accountInfoService, IAppConfiguration appConfiguration, 
            ISettingsService settingsService, ILoggerService logger, IDiagnosticService diagnosticService, IVaultMigrationService migrationService) : this(persistenceService, encryptionService, vaultItemService, accountInfoService, appConfiguration, settingsService, logger)
        {
            DiagnosticService = diagnosticService;
            MigrationService = migrationService;
        }

        /// <summary>
        /// Migration without diagnostics: DiagnosticService stays null, so HandleSqliteException
        /// reports nothing.
        /// </summary>
        public UwpVaultService(IPersistenceService persistenceService, IEncryptionService encryptionService,
            IVaultItemService vaultItemService, IAccountInfoService accountInfoService, IAppConfiguration appConfiguration,
            ISettingsService settingsService, ILoggerService logger, IVaultMigrationService migrationService)
            : this(persistenceService, encryptionService, vaultItemService, accountInfoService, appConfiguration, settingsService, logger, null, migrationService)
        {

        }

        /// <summary>
        /// Diagnostics without migration: MigrationService stays null, so InitEncryption and
        /// UnlockVault treat every device as having no legacy vault.
        /// </summary>
        public UwpVaultService(IPersistenceService persistenceService, IEncryptionService encryptionService,
            IVaultItemService vaultItemService, IAccountInfoService accountInfoService, IAppConfiguration appConfiguration, 
            ISettingsService settingsService, ILoggerService logger, IDiagnosticService diagnosticService) : this(persistenceService, encryptionService, vaultItemService, accountInfoService, appConfiguration, settingsService, logger, diagnosticService, null)
        {
            
        }

        #region dispose

        /// <summary>
        /// Standard dispose pattern. Only the database connection is released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing false nothing is released; with true the connection is closed, which also
        /// makes VaultStatus read Locked.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            CloseDatabaseConnection();
        }

        internal void CloseDatabaseConnection()
        {
            // Safe to call repeatedly. DatabaseConnection is null afterwards, which is what makes
            // VaultStatus read as Locked. The lock waits for a query running on another thread.
            lock (_connectionLock)
            {
                DatabaseConnection?.Dispose();
                DatabaseConnection = null;
            }
        }

        #endregion

        #region database

        /// <summary>
        /// Opens a new connection on DBPath, keys it, and publishes it in DatabaseConnection. It
        /// returns null without touching the file when no password is known. Batteries.Init sets up
        /// the native SQLite provider before the first open. If opening or keying throws, the error
        /// is logged and rethrown, and DatabaseConnection keeps its earlier value.
        /// </summary>
        internal SqliteConnection OpenDatabaseConnection()
        {
            if (DatabasePassword == null)
            {
                return null;
            }

            var sqliteConnection = new SqliteConnection(DatabaseConnectionString);
            try
            {
                SQLitePCL.Batteries.Init();
                sqliteConnection.Open();
                KeyDatabase(DatabasePassword, sqliteConnection);
            }
            catch (Exception e)
            {
                Logger.Log(e);
                throw;
            }
                        
            DatabaseConnection = sqliteConnection;
            return sqliteConnection;
        }

        private void KeyDatabase(string password, SqliteConnection connection)
        {
            // SQLite3MC reads the file for any statement run before the key, so the quoting runs on
            // a connection of its own.
            using (var quoteConnection = new SqliteConnection("Data Source=:memory:"))
            using (var quoteCmd = new SqliteCommand("SELECT quote($password);", quoteConnection))
            {
                quoteConnection.Open();
                quoteCmd.Parameters.AddWithValue("$password", password);
               
                // This looks a bit funny, but it's just how we have to set the PRAGMA key
                var quotedPassword = (string)quoteCmd.ExecuteScalar();
                using (var pragmaCmd = new SqliteCommand("PRAGMA key = " + quotedPassword, connection))
                {
                    pragmaCmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Builds one batch of upgrade SQL for oldVersion and runs it with the user_version update
        /// in a single transaction, so the version advances only if the schema change succeeded.
        /// Version 0 drops and recreates the general table, losing its rows. On SqliteException the
        /// error is tracked and the transaction rolled back without rethrowing; user_version stays
        /// old, so the next VerifyVaultStructure tries again.
        /// </summary>
        private void UpgradeDatabase(SqliteConnection db, int oldVersion, int newVersion)
        {
            var upgradeQuery = new StringBuilder();
            switch (oldVersion)
            {
                // Example: a file reporting user_version 0 gets the general table dropped and
                // recreated empty, then user_version set to 1, all in one commit.
                case 0:
                    upgradeQuery.Append("DROP TABLE " + Tables.General + ";");
                    upgradeQuery.Append("CREATE TABLE IF NOT EXISTS " + Tables.General + " (");
                    upgradeQuery.Append(Columns.General.Key + " TEXT PRIMARY KEY NOT NULL,");
                    upgradeQuery.Append(Columns.General.Value + " TEXT NOT NULL,");
                    upgradeQuery.Append(Columns.General.DateModified + " TEXT);");
                    break;
                case 1:
                    break;
            }

            using (var transaction = db.BeginTransaction())
            {
                using (var upgradeCmd = new SqliteCommand(upgradeQuery.ToString(), db, transaction))
                {
                    using (var versionCmd = new SqliteCommand($"PRAGMA user_version = {newVersion};", db, transaction))
                    {
                        try
                        {
                            upgradeCmd.ExecuteNonQuery();
                            versionCmd.ExecuteNonQuery();    
                            transaction.Commit();
                        }
                        catch (SqliteException e)
                        {
                            HandleSqliteException(e);
                            transaction.Rollback();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reports whether the file exists, opens, sits at the current version after any upgrade,
        /// and holds exactly the tables in Tables.All. It reuses DatabaseConnection when open,
        /// otherwise opens one, which stays open as the vault connection. Any SqliteException while
        /// reading the version or schema counts as invalid, which sends UnlockVault into
        /// delete-and-recreate.
        /// </summary>
        private bool VerifyVaultStructure()
        {
            var tables = Tables.All.ToList();

            if (!Directory.Exists(DBFolderPath) || !File.Exists(DBPath))
            {
                return false;
            }

            try
            {
                var connection = DatabaseConnection ?? OpenDatabaseConnection();

                var databaseVersion = DATABASE_VERSION;
                using (var getVersionCommand = new SqliteCommand("PRAGMA user_version;", connection))
                {
                    using (var reader = getVersionCommand.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            databaseVersion = reader.GetInt32(0);
                        }
                    }
                }

                // Only older files are upgraded; a file reporting a higher version passes on to
                // the table check unchanged.
                if (databaseVersion < DATABASE_VERSION)
                {
                    UpgradeDatabase(connection, databaseVersion, DATABASE_VERSION);
                }

                // Each table listed by sqlite_master is struck off a copy of Tables.All. An
                // unexpected name fails at once, and any name left at the end means a missing
                // table. Example: a file with vaults, vault_items and general but no
                // pending_deletes ends with one name left and returns false.
                using (var cmd = new SqliteCommand("SELECT name FROM Sqlite_master WHERE type='table';", connection))
                {
                    using (var row = cmd.ExecuteReader())
                    {
                        while (row.Read())
                        {
                            if (!tables.Remove(row.GetString(0)))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch (SqliteException)
            {
                return false;
            }

            return tables.Count == 0;
        }

        /// <summary>
        /// Only reports to diagnostics when that service is present. It neither logs nor rethrows,
        /// so each caller builds its own failure Result.
        /// </summary>
        private void HandleSqliteException(SqliteException e)
        {
            DiagnosticService?.TrackEvent(ClientEvent.DatabaseError, e.ToString());
        }
        #endregion

        #region database setup

        /// <summary>
        /// Creates the folder if needed and makes a new random database password. It encrypts the
        /// password through EncryptionService, persists the ciphertext under DatabasePasswordKey,
        /// and then creates the tables, which also opens the connection. An encryption or
        /// persistence failure returns that Result before any database file is written.
        /// </summary>
        public Result CreateDB()
        {
            if (!Directory.Exists(DBFolderPath))
            {
                Directory.CreateDirectory(DBFolderPath);
            }

            // The plain value stays in memory for CreateTables to key the new file; only the
            // encrypted copy is persisted for later unlocks.
            DatabasePassword = Guid.NewGuid().ToString();
            var encryptedPassword = EncryptionService.Encrypt(DatabasePassword, "");
            if (!encryptedPassword.IsSuccess)
            {
                Logger.Log("VaultService: error encrypting database password", LogLevel.Error);
                return encryptedPassword;
            }

            var persistResult = PersistenceService.Persist(DatabasePasswordKey, encryptedPassword.Value);
            if (!persistResult.IsSuccess)
            {
                Logger.Log("VaultService: error saving database password", LogLevel.Error);
                return persistResult;
            }

            return CreateTables();
        }
        private Result CreateTables()
        {
            var db = OpenDatabaseConnection();

            using (var createTables = new SqliteCommand(
                $"CREATE TABLE IF NOT EXISTS {Tables.Vaults} (" +
                $"{Columns.Vaults.Uuid} TEXT PRIMARY KEY NOT NULL," +
                $"{Columns.Vaults.Name} TEXT," +
                $"{Columns.Vaults.DateSynced} TEXT);" +

                $"CREATE TABLE IF NOT EXISTS {Tables.VaultItems} (" +
                $"{Columns.VaultItems.Uuid} TEXT PRIMARY KEY NOT NULL," +
                $"{Columns.VaultItems.VaultUuid} TEXT NOT NULL," +
                $"{Columns.VaultItems.ItemUuid} TEXT," +
                $"{Columns.VaultItems.PreviousUuid} TEXT," +
                $"{Columns.VaultItems.KeyGenerator} TEXT NOT NULL," +
                $"{Columns.VaultItems.DateSynced} TEXT," +
                $"{Columns.VaultItems.Metadata} TEXT," +
                $"{Columns.VaultItems.Content} TEXT);" +

                $"CREATE TABLE IF NOT EXISTS {Tables.PendingDeletes} (" +
                $"{Columns.PendingDeletes.Uuid} TEXT PRIMARY KEY NOT NULL," +
                $"{Columns.PendingDeletes.VaultUuid} TEXT);" +

                $"CREATE TABLE IF NOT EXISTS {Tables.General} (" +
                $"{Columns.General.Key} TEXT PRIMARY KEY NOT NULL," +
                $"{Columns.General.Value} TEXT NOT NULL," +
                $"{Columns.General.DateModified} TEXT);" +

                $"PRAGMA user_version = {DATABASE_VERSION}", db))
            {
                createTables.ExecuteNonQuery();
            }

            using (var insertDateSyncedKey = new SqliteCommand(
                $"INSERT INTO {Tables.General} ({Columns.General.Key},{Columns.General.Value}) VALUES (@key,@date)", db))
            {
                insertDateSyncedKey.Parameters.AddWithValue("@key", GeneralTableKeys.DateSynced);
                insertDateSyncedKey.Parameters.AddWithValue("@date", DateTime.UtcNow.ToString("u"));

                if (insertDateSyncedKey.ExecuteNonQuery() > 0)
                {
                    return Result.Success();
                }
                Logger.Log("VaultService: error creating vault database", LogLevel.Error);
            }

            return Result.Failure(ErrorType.Database);
        }



        /// <summary>
        /// Returns Failure(Unknown) both when there is no file and when File.Delete throws, so a
        /// caller cannot tell these apart from the Result. Closing the connection also leaves
        /// VaultStatus at Locked until something reopens it.
        /// </summary>
        public Result DeleteDB()
        {
            if (File.Exists(DBPath))
            {
                // Make sure the db is closed before we try to delete it
                CloseDatabaseConnection();
                try
                {
                    File.Delete(DBPath);
                    return Result.Success();
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                    // Fall through to the failure case ...
                }
            }

            return Result.Failure(ErrorType.Unknown);
        }
        #endregion

        #region user functions

        /// <summary>
        /// Initialises the encryption service from the account keyring, the new device key and the
        /// vault password, then recovers the database password. A missing keyring or device key
        /// returns INVALID_DATA with its own subtype; an encryption init failure passes its error
        /// on. When a database file or legacy vault exists, a stored password that is absent or
        /// fails to decrypt gives DATABASE_PASSWORD_NOT_FOUND. A null MigrationService counts as no
        /// legacy vault. DatabasePassword is assigned only on the final path.
        /// </summary>
        private Result InitEncryption(DisposableString vaultPassword)
        {
            var keyRing = AccountInfoService.GetKeyRing();
            if (keyRing == null)
            {
                Logger.Log("VaultService: error retrieving keyring", LogLevel.Error);
                return Result.Failure(ErrorType.INVALID_DATA, ErrorSubType.CREDENTIALS_VALIDATION_KEYRING_READ_FAILED);
            }

            var newDkStr = AccountInfoService.GetNewDeviceKey();
            if (newDkStr == null)
            {
                Logger.Log("VaultService: error retrieving new device key", LogLevel.Error);
                return Result.Failure(ErrorType.INVALID_DATA, ErrorSubType.CREDENTIALS_VALIDATION_NEWDEVICEKEY_READ_FAILED);
            }

            var initResult = EncryptionService.InitEncryption(keyRing, vaultPassword, newDkStr);
            if (!initResult.IsSuccess)
            {
                Logger.Log("VaultService: error initializing encryption", LogLevel.Error);
                return Result.Failure(initResult.Error);
            }

            // Read before the existence checks, because this one result decides both the
            // first-unlock shortcut and the error after it.
            var encPassword = PersistenceService.GetObject<EncryptedData>(DatabasePasswordKey);
            // A device's first unlock has neither file nor key yet: UnlockVault's CreateDB makes both.
            if (!encPassword.IsSuccess && !DatabaseExists() && MigrationService?.LegacyVaultExists() != true)
            {
                return Result.Success();
            }

            if (!encPassword.IsSuccess)
            {
                Logger.Log("VaultService: error retrieving database password", LogLevel.Error);
                return Result.Failure(ErrorType.Database, ErrorSubType.DATABASE_PASSWORD_NOT_FOUND);
            }

            var decPassword = EncryptionService.DecryptString(encPassword.Value, "");
            if (!decPassword.IsSuccess)
            {
                Logger.Log("VaultService: error decrypting database password", LogLevel.Error);
                return Result.Failure(ErrorType.Database, ErrorSubType.DATABASE_PASSWORD_NOT_FOUND);
            }

            DatabasePassword = decPassword.Value;

            return Result.Success();
        }
        /// <summary>
        /// InitEncryption must succeed first, since it supplies DatabasePassword for every later
        /// open. With no current file and a legacy vault present, a fresh schema is filled by
        /// MigrateDatabase; otherwise VerifyVaultStructure opens and checks the file. Example on a
        /// new device: InitEncryption returns early, and no file exists, so verification fails.
        /// DeleteDB then returns a failure that is not checked, and CreateDB makes the password,
        /// the file and the tables.
        /// </summary>
        public Result UnlockVault(DisposableString vaultPass)
        {
            var fileInit = InitEncryption(vaultPass);
            if (!fileInit.IsSuccess)
            {
                return fileInit;
            }
            
            // The legacy vault is looked for only when there is no current database file, so an
            // existing file always takes the verify path.
            var dbFileExists = DatabaseExists();
            var legacyFileExists = false;
            if (!dbFileExists && MigrationService != null)
            {
                legacyFileExists = MigrationService.LegacyVaultExists();
            }
            
            // Migration mode we create a DB then populate the values, else we will verify the database as normal
            if (legacyFileExists)
            {
                CreateTables();
                var migrateResult = MigrateDatabase(vaultPass);
                if (!migrateResult.IsSuccess)
                {
                    // Without the new file, the next unlock finds the legacy vault and migrates again.
                    DeleteDB();
                    return migrateResult;
                }
            }
            else if (!VerifyVaultStructure())
            {
                // Structure invalid, recreate DB
                Logger.Log("VaultService: Vault Corrupted");
                DeleteDB();
                CreateDB();
                Logger.Log("VaultService: Created new DB");
            }

            Logger.Log("VaultService: Vault Unlocked");

            // Both timers start only after the file is ready. ResetInactivityTimer begins the idle
            // checks, and ResetKeyringTimeout pushes VaultTimeout to the encryption service before
            // listeners hear VaultUnlocked.
            ResetInactivityTimer();
            ResetKeyringTimeout();
            VaultUnlocked?.Invoke(this, EventArgs.Empty);

            return Result.Success();
        }

        /// <summary>
        /// Unlocks the legacy vault, then extracts vaults, items and pending deletes, and inserts
        /// each set whose extraction succeeded; a failed extraction skips only its own insert. Once
        /// the legacy unlock succeeds, FinishMigration runs whatever happens after it. The result
        /// is the first failure in this order: the three extractions, each vault insert, the item
        /// batch, then the pending-delete batch. Items go in with notifyChange false, so no change
        /// events fire during the unlock.
        /// </summary>
        private Result MigrateDatabase(DisposableString password)
        {
            var unlockVaultResult = MigrationService.UnlockLegacyVault(password);
            if (!unlockVaultResult.IsSuccess)
            {
                return unlockVaultResult;
            }

            var results = new List<Result>();
            var vaultsResult = MigrationService.ExtractVaults();
            results.Add(vaultsResult);
            var apiVaultItemsResult = MigrationService.ExtractApiVaultItems();
            results.Add(apiVaultItemsResult);
            var pendingDeletesResult = MigrationService.ExtractPendingDeletes();
            results.Add(pendingDeletesResult);
            
            if (vaultsResult.IsSuccess)
            {
                // Each vault is inserted on its own, so one failing vault does not stop the rest,
                // and each adds its own entry to results.
                results.AddRange(vaultsResult.Value.Select(InsertVault));
            }
            if (apiVaultItemsResult.IsSuccess)
            {
                results.Add(BulkInsertApiVaultItem(apiVaultItemsResult.Value, false));
            }
            if (pendingDeletesResult.IsSuccess)
            {
                results.Add(BulkInsertPendingDeletes(pendingDeletesResult.Value));
            }

            // Runs even after failed extractions or inserts, before the first failure is picked
            // out and returned.
            MigrationService.FinishMigration();
            return results.FirstOrDefault(r => !r.IsSuccess) ?? Result.Success();
        }

        /// <summary>
        /// Stops the idle checks and closes the connection before wiping the keyring, so data
        /// methods report Locked even if the wipe fails. Only a successful wipe clears
        /// DatabasePassword and raises VaultLocked. On failure DatabasePassword keeps its value and
        /// the failing Result is returned.
        /// </summary>
        public Result LockVault()
        {
            CancelInactivityTimer();
            CloseDatabaseConnection();

            var result = EncryptionService.WipeKeyRing();
            if (result.IsSuccess)
            {
                Logger.Log("VaultService: Vault Locked");

                DatabasePassword = null;

                VaultLocked?.Invoke(this, EventArgs.Empty);

                return result;
            }

            Logger.Log("VaultService: error wiping keyring", LogLevel.Error);
            return result;
        }

        /// <summary>
        /// Records activity for the idle checker. The flag makes the next check extend the keyring
        /// timeout instead of testing idle time, and LastActivityTime becomes the point idle time
        /// is measured from.
        /// </summary>
        public void ResetVaultTimeout()
        {
            HasRecentActivity = true;
            LastActivityTime = DateTime.Now;
        }

        /// <summary>
        /// Answers from the encryption service's initialised check alone; the database connection
        /// is not consulted, unlike the private VaultStatus property used by the data methods.
        /// </summary>
        public VaultStatus GetVaultStatus()
        {
            if (!EncryptionService.CheckInitialised().IsSuccess)
            {
                return VaultStatus.Locked;
            }

            return VaultStatus.Unlocked;
        }
        #endregion

        #region database interface

        /// <summary>
        /// Creates a vault with a new GUID uuid and no sync date. Any insert failure is reported as
        /// Database, without the inner error.
        /// </summary>
        public Result<Vault> CreateVault(string name)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<Vault>.Failure(ErrorType.Locked);
            }

            var vault = new Vault(Guid.NewGuid().ToString(), name, null);

            if (!InsertVault(vault).IsSuccess)
            {
                Logger.Log("VaultService: error creating vault", LogLevel.Error);
                return Result<Vault>.Failure(ErrorType.Database);
            }
            return vault.WrapResult();
        }

        /// <summary>
        /// Reads every vault row. Never-synced vaults store "" as their date, which TryParse
        /// rejects, so they come back with a null date.
        /// </summary>
        public Result<List<Vault>> GetVaults()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<List<Vault>>.Failure(ErrorType.Locked);
            }

            var sql = $"SELECT {Columns.Vaults.Uuid}, {Columns.Vaults.Name}, {Columns.Vaults.DateSynced} FROM {Tables.Vaults}";

            var vaults = new List<Vault>();
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var valid = DateTime.TryParse(reader.GetString(2),
                                    out DateTime date);
                                var vault = new Vault(reader.GetString(0), reader.GetString(1),
                                    valid ? (DateTime?) date : null);
                                vaults.Add(vault);
                            }
                        }

                        return Result<List<Vault>>.Success(vaults);
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<List<Vault>>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Deletes the item row and records a pending delete in one transaction. Null Content means
        /// the item was not decrypted, and it yields WRONG_PASSWORD without touching the database.
        /// If no row matches, or the pending insert adds other than one row, the method returns
        /// before Commit, and disposing the transaction rolls both statements back.
        /// </summary>
        public Result DeleteVaultItem(VaultItem item)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            if (item.Content == null)
            {
                return Result.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            var deleteVaultItemSql = $"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            var insertPendingDeleteSql = $"INSERT INTO {Tables.PendingDeletes} ({Columns.PendingDeletes.Uuid}," +
                                         $"{Columns.PendingDeletes.VaultUuid}) VALUES (@uuid,@vaultUuid)";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;

                using (var transaction = databaseConnection.BeginTransaction())
                {
                    using (var deleteVaultItemCmd = new SqliteCommand(deleteVaultItemSql, databaseConnection, transaction))
                    {
                        using (var insertPendingDeleteCmd = new SqliteCommand(insertPendingDeleteSql, databaseConnection, transaction))
                        {
                            deleteVaultItemCmd.Parameters.AddWithValue("@uuid", item.Uuid);
                            // An unsynced item with a PreviousUuid records that PreviousUuid; any
                            // other item records its own uuid. Example: item B with DateSynced
                            // null and PreviousUuid A records A, while a synced item C records C.
                            insertPendingDeleteCmd.Parameters.AddWithValue("@uuid",
                                !string.IsNullOrEmpty(item.PreviousUuid) && !item.DateSynced.HasValue ? item.PreviousUuid : item.Uuid);
                            insertPendingDeleteCmd.Parameters.AddWithValue("@vaultUuid", item.VaultUuid);
                            try
                            {
                                // Zero rows means the uuid is not stored; returning here skips
                                // Commit, so the transaction is rolled back on dispose.
                                if (deleteVaultItemCmd.ExecuteNonQuery() == 0)
                                {
                                    return Result.Failure(ErrorType.NotFound);
                                }
                                if (insertPendingDeleteCmd.ExecuteNonQuery() != 1)
                                {
                                    return Result.Failure(ErrorType.Database);
                                }
                                transaction.Commit();
                            }
                            catch (SqliteException e)
                            {
                                HandleSqliteException(e);
                                transaction.Rollback();
                                return Result.Failure(ErrorType.Database);
                            }
                        }
                    }
                }

            }

            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Remove(item));
            VaultContentsChanged?.Invoke(this, EventArgs.Empty);

            return Result.Success();
        }

        /// <summary>
        /// Items with null Content are skipped silently. Only a list with no decrypted item, an
        /// empty one included, fails with WRONG_PASSWORD. All writes share one transaction that
        /// commits even when some items fail. A SqliteException rolls everything back instead. One
        /// Refresh event follows the commit, and the first recorded failure, if any, is returned.
        /// </summary>
        public Result BulkDeleteVaultItem(List<VaultItem> items)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var decryptedItems = items.Where(item => item.Content != null).ToList();
            if (decryptedItems.Count == 0)
            {
                return Result.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            var results = new List<Result>();

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in decryptedItems)
                        {
                            using (var deleteVaultItemCmd = new SqliteCommand($"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid", databaseConnection))
                            {
                                deleteVaultItemCmd.Transaction = transaction;
                                deleteVaultItemCmd.Parameters.AddWithValue("@uuid", item.Uuid);

                                // An item whose delete hits other than exactly one row gets a
                                // Database failure and no pending delete; the loop moves on to the
                                // next item.
                                if (deleteVaultItemCmd.ExecuteNonQuery() != 1)
                                {
                                    results.Add(Result.Failure(ErrorType.Database));
                                    continue;
                                }
                            }
                            using (var insertPendingDeleteCmd = new SqliteCommand($"INSERT INTO {Tables.PendingDeletes} ({Columns.PendingDeletes.Uuid},{Columns.PendingDeletes.VaultUuid}) VALUES (@uuid,@vaultUuid)", databaseConnection))
                            {
                                insertPendingDeleteCmd.Transaction = transaction;
                                insertPendingDeleteCmd.Parameters.AddWithValue("@uuid",
                                    !string.IsNullOrEmpty(item.PreviousUuid) && !item.DateSynced.HasValue ? item.PreviousUuid : item.Uuid);
                                insertPendingDeleteCmd.Parameters.AddWithValue("@vaultUuid", item.VaultUuid);
                                // A failed pending insert does not undo this item's delete. Both
                                // stay in the committed transaction, and results records a
                                // Database failure.
                                results.Add(insertPendingDeleteCmd.ExecuteNonQuery() == 1 ? Result.Success() : Result.Failure(ErrorType.Database));
                            }
                        }
                        transaction.Commit();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        transaction.Rollback();
                        return Result.Failure(ErrorType.Database);
                    }
                }

            }
                
            VaultContentsChanged?.Invoke(this, EventArgs.Empty);
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Refresh());

            return results.FirstOrDefault(result => !result.IsSuccess) ?? Result.Success();
        }


        /// <summary>
        /// Reads date_synced from the general table and parses it. A stored value that does not
        /// parse gives DATABASE_ERROR_INVALID_LAST_SYNC. The value is written in UTC "u" format,
        /// and DateTime.TryParse returns it converted to local time.
        /// </summary>
        public Result<DateTime> GetLastSyncDate()
        {

            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<DateTime>.Failure(ErrorType.Locked);
            }

            return SelectGeneralValue(GeneralTableKeys.DateSynced).Map(v => ParseNullableDate(v)).Then(d =>
                    d.HasValue ? d.Value.WrapResult() : Result<DateTime>.Failure(ErrorType.DATABASE_ERROR_INVALID_LAST_SYNC));
        }




        /// <summary>
        /// Builds a VaultItem through VaultItemService from the raw row. A null from
        /// InstantiateVaultItem maps to Database rather than NotFound. Column 5 is read as text and
        /// parsed, so the "" stored for unsynced items gives a null DateSynced.
        /// </summary>
        public Result<VaultItem> GetVaultItem(string uuid)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<VaultItem>.Failure(ErrorType.Locked);
            }

            var sql = $"SELECT {Columns.VaultItems.All} FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", uuid);
                    try
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                var item = VaultItemService.InstantiateVaultItem(reader.GetString(0),
                                    reader.GetString(1),
                                    reader.GetNullableString(2),
                                    reader.GetNullableString(3),
                                    reader.GetString(4),
                                    ParseNullableDate(reader.GetString(5)),
                                    reader.GetString(6),
                                    reader.GetNullableString(7));
                                if (item == null)
                                {
                                    return Result<VaultItem>.Failure(ErrorType.Database);
                                }

                                return item.WrapResult();
                            }

                            return Result<VaultItem>.Failure(ErrorType.NotFound);
                        }
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        return Result<VaultItem>.Failure(ErrorType.Database);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the item through InsertVaultItemInternal. Change events, including New with the
        /// item, fire only when that insert succeeds.
        /// </summary>
        public Result InsertVaultItem(VaultItem item)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<VaultItem>.Failure(ErrorType.Locked);
            }

            var result = InsertVaultItemInternal(item);
            if (result.IsSuccess)
            {
                VaultContentsChanged?.Invoke(this, EventArgs.Empty);
                VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.New(item));
            }

            return result;
        }

        /// <summary>
        /// Inserts every row in one transaction. Any SqliteException, such as a uuid already
        /// present under the primary key, rolls back the whole batch and returns Database. An empty
        /// list commits nothing and succeeds. No change events are raised.
        /// </summary>
        public Result BulkInsertPendingDeletes(List<PendingDelete> pendingDeletes)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        foreach (var pendingDelete in pendingDeletes)
                        {
                            using (var cmd = new SqliteCommand(
                                $"INSERT INTO {Tables.PendingDeletes} ({Columns.PendingDeletes.All})" +
                                $"VALUES (@uuid,@vaultUuid)", databaseConnection, transaction))
                            {
                                cmd.Parameters.AddWithValue("@uuid", pendingDelete.Uuid);
                                cmd.Parameters.AddWithValue("@vaultUuid", pendingDelete.VaultUuid);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        transaction.Rollback();
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }

            return Result.Success();
        }

        /// <summary>
        /// Inserts raw API items in one transaction, all or nothing on SqliteException; a single
        /// duplicate uuid fails the whole batch. Null PreviousUuid and Content become SQL NULL, and
        /// a null DateSynced becomes "", the encoding the readers expect. With notifyChange false,
        /// as MigrateDatabase passes, no Refresh events are raised.
        /// </summary>
        internal Result BulkInsertApiVaultItem(List<ApiVaultItem> items, bool notifyChange = true)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in items)
                        {
                            using (var cmd = new SqliteCommand(
                                $"INSERT INTO {Tables.VaultItems} ({Columns.VaultItems.All})" +
                                $"VALUES (@uuid,@vaultUuid,@itemUuid,@previousUuid,@keyGenerator,@dateSynced,@metadata,@content)",
                                databaseConnection, transaction))
                            {
                                cmd.Parameters.AddWithValue("@uuid", item.Uuid);
                                cmd.Parameters.AddWithValue("@vaultUuid", item.VaultUuid);
                                cmd.Parameters.AddWithValue("@itemUuid", item.ItemUuid);
                                cmd.Parameters.AddWithValue("@previousUuid", item.PreviousUuid ?? (object) DBNull.Value);
                                cmd.Parameters.AddWithValue("@keyGenerator", item.KeyGenerator);
                                cmd.Parameters.AddWithValue("@dateSynced",
                                    item.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                                cmd.Parameters.AddWithValue("@metadata", item.Metadata);
                                cmd.Parameters.AddWithValue("@content", item.Content ?? (object) DBNull.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        transaction.Rollback();
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }

            if (notifyChange)
            {
                VaultContentsChanged?.Invoke(this, EventArgs.Empty);
                VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Refresh());
            }

            return Result.Success();
        }

        /// <summary>
        /// Items that ConvertToApiRepresentation returns null for are dropped without being
        /// reported; the rest are inserted with change events.
        /// </summary>
        public Result BulkInsertVaultItem(List<VaultItem> items)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var apiItems = items.Select(i => VaultItemService.ConvertToApiRepresentation(i)).Where(i => i != null);

            return BulkInsertApiVaultItem(apiItems.ToList());
        }

        /// <summary>
        /// Returns the item unchanged if it is already trashed. Otherwise VaultItemService builds a
        /// trashed copy, and a null copy is reported as WRONG_PASSWORD. The copy replaces the
        /// stored row through UpdateVaultItemInternal, which raises an Update event.
        /// </summary>
        public Result<VaultItem> TrashVaultItem(VaultItem item)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<VaultItem>.Failure(ErrorType.Locked);
            }

            if (item.Metadata.IsTrashed)
            {
                return item.WrapResult();
            }

            var trashedCopy = VaultItemService.TrashVaultItem(item);

            if (trashedCopy == null)
            {
                return Result<VaultItem>.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            return UpdateVaultItemInternal(trashedCopy, item, false, true);
        }

        /// <summary>
        /// Mirror of TrashVaultItem: an item that is not trashed is returned unchanged, and a null
        /// restored copy is reported as WRONG_PASSWORD.
        /// </summary>
        public Result<VaultItem> RestoreVaultItem(VaultItem item)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<VaultItem>.Failure(ErrorType.Locked);
            }

            if (!item.Metadata.IsTrashed)
            {
                return item.WrapResult();
            }

            var restoredCopy = VaultItemService.RestoreVaultItem(item);

            if (restoredCopy == null)
            {
                return Result<VaultItem>.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            return UpdateVaultItemInternal(restoredCopy, item, false, true);
        }

        /// <summary>
        /// Overwrites date_synced with the current UTC time through INSERT OR REPLACE, so it also
        /// works when that row is absent.
        /// </summary>
        public Result UpdateSyncDate()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            return InsertGeneralValue(GeneralTableKeys.DateSynced, DateTime.UtcNow.ToString("u"));
        }

        public Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem)
        {
            return UpdateVaultItemInternal(newItem, oldItem, false, true);
        }

        /// <summary>
        /// dateFilledUpdate true makes listeners receive UpdateQuietly instead of Update; the
        /// database work is the same.
        /// </summary>
        public Result UpdateVaultItem(VaultItem newItem, VaultItem oldItem, bool dateFilledUpdate)
        {
            return UpdateVaultItemInternal(newItem, oldItem, dateFilledUpdate, true);
        }

        /// <summary>
        /// Replaces oldItem's row with newItem's by deleting the old uuid and inserting the new row
        /// in one transaction. Both items need decrypted Content, else WRONG_PASSWORD. newItem's
        /// metadata is encrypted before any SQL, and a failure returns Encryption. Metadata and
        /// EncryptedContent are stored as JSON. A missing old row returns NotFound, and the
        /// uncommitted transaction rolls back on dispose. The returned item is the one actually
        /// written.
        /// </summary>
        private Result<VaultItem> UpdateVaultItemInternal(VaultItem newItem, VaultItem oldItem, bool dateFilledUpdate, bool notifyChange)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<VaultItem>.Failure(ErrorType.Locked);
            }
            
            if ((newItem.Content == null) || (oldItem.Content == null))
            {
                return Result<VaultItem>.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            var encryptMetaDataResult = VaultItemService.EncryptVaultItemMetadata(newItem);
            if (!encryptMetaDataResult.IsSuccess)
            {
                return Result<VaultItem>.Failure(ErrorType.Encryption);
            }
            
            //if dateSynced == null then do not create a new vault item version, update existing entries
            if (!oldItem.DateSynced.HasValue)
            {
                // CloneVaultItem receives three nulls and oldItem's PreviousUuid, or "" when it is
                // null or empty. Its result replaces newItem for the insert, the events and the
                // returned value.
                newItem = VaultItemService.CloneVaultItem(newItem,
                    null,
                    null,
                    null,
                    string.IsNullOrEmpty(oldItem.PreviousUuid) ? "" : oldItem.PreviousUuid);
            }
            
            var deleteVaultItemSql = $"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            var insertVaultItemSql = $"INSERT INTO {Tables.VaultItems} ({Columns.VaultItems.All})" +
                                     $"VALUES (@uuid,@vaultUuid,@itemUuid,@previousUuid,@keyGenerator,@dateSynced,@metadata,@content)";
               
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    using (var deleteVaultItemCmd = new SqliteCommand(deleteVaultItemSql, databaseConnection, transaction))
                    using (var insertVaultItemCmd = new SqliteCommand(insertVaultItemSql, databaseConnection, transaction))
                    {
                        deleteVaultItemCmd.Parameters.AddWithValue("@uuid", oldItem.Uuid);
                        insertVaultItemCmd.Parameters.AddWithValue("@uuid", newItem.Uuid);
                        insertVaultItemCmd.Parameters.AddWithValue("@vaultUuid", newItem.VaultUuid);
                        insertVaultItemCmd.Parameters.AddWithValue("@itemUuid", newItem.ItemUuid);
                        insertVaultItemCmd.Parameters.AddWithValue("@previousUuid", newItem.PreviousUuid ?? (object) DBNull.Value);
                        insertVaultItemCmd.Parameters.AddWithValue("@keyGenerator", newItem.KeyGenerator);
                        insertVaultItemCmd.Parameters.AddWithValue("@dateSynced", newItem.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                        insertVaultItemCmd.Parameters.AddWithValue("@metadata", JsonConvert.SerializeObject(encryptMetaDataResult.Value));
                        insertVaultItemCmd.Parameters.AddWithValue("@content", JsonConvert.SerializeObject(newItem.Content.EncryptedContent) ?? (object) DBNull.Value);
                        try
                        {
                            // Deleting first lets the new row reuse the old uuid without a primary
                            // key conflict.
                            if (deleteVaultItemCmd.ExecuteNonQuery() == 0)
                            {
                                return Result<VaultItem>.Failure(ErrorType.NotFound);
                            }
                            if (insertVaultItemCmd.ExecuteNonQuery() != 1)
                            {
                                return Result<VaultItem>.Failure(ErrorType.Database);
                            }
                            transaction.Commit();
                        }
                        catch (SqliteException e)
                        {
                            HandleSqliteException(e);
                            transaction.Rollback();
                            return Result<VaultItem>.Failure(ErrorType.Database);
                        }
                    }
                }
            }

            if (notifyChange)
            {
                VaultContentsChanged?.Invoke(this, EventArgs.Empty);
                if (!dateFilledUpdate)
                {
                    VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Update(oldItem, newItem));
                }
                else
                {
                    VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.UpdateQuietly(oldItem, newItem));
                }
            }

            return newItem.WrapResult();
        }

        /// <summary>
        /// Bulk form of UpdateVaultItemInternal over (new, old) pairs, with one transaction that
        /// commits the pairs that worked. Pairs without both contents, or whose metadata encryption
        /// fails, get a failure entry and are skipped. A successful delete adds a Success entry and
        /// the insert adds another, so a written pair has two entries. The first failure is
        /// returned, and events are always a single Refresh.
        /// </summary>
        private Result BulkUpdateVaultItem(List<(VaultItem NewItem, VaultItem OldItem)> updates)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            // The batch is refused with WRONG_PASSWORD only when not one pair has both contents;
            // an empty list is refused the same way.
            if (updates.Where(update => (update.Item1.Content != null) && (update.Item2.Content != null)).ToList()
                    .Count == 0)
            {
                return Result.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD);
            }

            var results = new List<Result>();

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    try
                    {
                        foreach (var update in updates)
                        {
                            var oldItem = update.OldItem;
                            var newItem = update.NewItem;
                            if (newItem.Content == null || oldItem.Content == null)
                            {
                                results.Add(Result.Failure(ErrorType.Database, ErrorSubType.WRONG_PASSWORD));
                                continue;
                            }

                            var newMetadataResult = VaultItemService.EncryptVaultItemMetadata(newItem);

                            if (!newMetadataResult.IsSuccess)
                            {
                                results.Add(newMetadataResult);
                                continue;
                            }

                            //if dateSynced == null then do not create a new vault item version, update existing entries
                            if (!oldItem.DateSynced.HasValue)
                            {
                                newItem = VaultItemService.CloneVaultItem(newItem,
                                    null,
                                    null,
                                    null,
                                    string.IsNullOrEmpty(oldItem.PreviousUuid) ? "" : oldItem.PreviousUuid);
                            }

                            using (var deleteCmd = new SqliteCommand(
                                $"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid",
                                databaseConnection))
                            {
                                deleteCmd.Transaction = transaction;
                                deleteCmd.Parameters.AddWithValue("@uuid", oldItem.Uuid);
                                // A delete that hits other than one row records a failure and
                                // skips this pair's insert, so nothing new is written for it.
                                if (deleteCmd.ExecuteNonQuery() != 1)
                                {
                                    results.Add(Result.Failure(ErrorType.Database));
                                    continue;
                                }

                                results.Add(Result.Success());
                            }

                            using (var insertCmd = new SqliteCommand(
                                $"INSERT INTO {Tables.VaultItems} ({Columns.VaultItems.All}) VALUES (@uuid,@vaultUuid,@itemUuid,@previousUuid,@keyGenerator,@dateSynced,@metadata,@content)",
                                databaseConnection))
                            {
                                insertCmd.Transaction = transaction;
                                insertCmd.Parameters.AddWithValue("@uuid", newItem.Uuid);
                                insertCmd.Parameters.AddWithValue("@vaultUuid", newItem.VaultUuid);
                                insertCmd.Parameters.AddWithValue("@itemUuid", newItem.ItemUuid);
                                insertCmd.Parameters.AddWithValue("@previousUuid",
                                    newItem.PreviousUuid ?? (object) DBNull.Value);
                                insertCmd.Parameters.AddWithValue("@keyGenerator", newItem.KeyGenerator);
                                insertCmd.Parameters.AddWithValue("@dateSynced",
                                    newItem.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                                insertCmd.Parameters.AddWithValue("@metadata",
                                    JsonConvert.SerializeObject(newMetadataResult.Value));
                                insertCmd.Parameters.AddWithValue("@content",
                                    JsonConvert.SerializeObject(newItem.Content.EncryptedContent));
                                results.Add(insertCmd.ExecuteNonQuery() == 1
                                    ? Result.Success()
                                    : Result.Failure(ErrorType.Database));
                            }
                        }

                        transaction.Commit();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        transaction.Rollback();
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }

            VaultContentsChanged?.Invoke(this, EventArgs.Empty);
            VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Refresh());

            return results.FirstOrDefault(result => !result.IsSuccess) ?? Result.Success();
        }

        /// <summary>
        /// Already-trashed items, and those VaultItemService returns no trashed copy for, are left
        /// out. If nothing remains, including for an empty list, BulkUpdateVaultItem returns
        /// WRONG_PASSWORD. Example: three items, one already trashed and one the service returns
        /// null for, give a single update pair.
        /// </summary>
        public Result BulkTrashVaultItem(List<VaultItem> items)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var updates = items
                .Where(item => !item.Metadata.IsTrashed)
                .Select(item => (VaultItemService.TrashVaultItem(item), item))
                .Where(update => update.Item1 != null)
                .ToList();

            return BulkUpdateVaultItem(updates);
        }

        /// <summary>
        /// Mirror of BulkTrashVaultItem: only trashed items with a non-null restored copy become
        /// update pairs.
        /// </summary>
        public Result BulkRestoreVaultItem(List<VaultItem> items)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var updates = items.Where(item => item.Metadata.IsTrashed)
                .Select(item => (VaultItemService.RestoreVaultItem(item), item))
                .Where(update => update.Item1 != null)
                .ToList();

            return BulkUpdateVaultItem(updates);
        }

        /// <summary>
        /// Cancels the pending check and starts a fresh ten-second cycle. LastActivityTime is not
        /// moved, so idle time already counted carries over.
        /// </summary>
        public void ResetInactivityTimer()
        {
            CancelInactivityTimer();
            StartInactivityTimer();
        }

        /// <summary>
        /// Checks only that the file is present; it says nothing about whether the file opens or
        /// has the right tables.
        /// </summary>
        public bool DatabaseExists()
        {
            return File.Exists(DBPath);
        }

        /// <summary>
        /// Rewrites local identifiers after a sync, all in one transaction. The row with oldUuid
        /// takes the item's uuid, item_uuid and date_synced, rows whose previous_uuid is oldUuid
        /// point to the new uuid, and a pending delete under oldUuid is renamed. item.DateSynced
        /// must have a value; a null one throws InvalidOperationException, which the
        /// SqliteException handler does not catch. Row counts are not checked, so an unknown
        /// oldUuid still commits and succeeds.
        /// </summary>
        public Result UpdateVaultItemSyncDate(ApiVaultItem item, string oldUuid)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            VaultItem notifiableItem = null;
            // The old item is read before the transaction and only feeds the event; a failed read
            // just means no event.
            var existingItem = GetVaultItem(oldUuid);
            if (existingItem.IsSuccess)
            {
                notifiableItem = existingItem.Value;
            }

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;

                using (var transaction = databaseConnection.BeginTransaction())
                using (var updateVaultItemCmd = databaseConnection.CreateCommand())
                using (var updateRelatedItemsCmd = databaseConnection.CreateCommand())
                using (var updatePendingDeletesCmd = databaseConnection.CreateCommand())
                {
                    try
                    {
                        updateVaultItemCmd.Transaction = transaction;
                        updateVaultItemCmd.CommandText = $"UPDATE {Tables.VaultItems} SET {Columns.VaultItems.Uuid}=@uuid, {Columns.VaultItems.ItemUuid}=@itemUuid, {Columns.VaultItems.DateSynced}=@dateSynced WHERE {Columns.VaultItems.Uuid}=@oldUuid";
                        updateVaultItemCmd.Parameters.AddWithValue("@uuid", item.Uuid);
                        updateVaultItemCmd.Parameters.AddWithValue("@itemUuid", item.ItemUuid);
                        updateVaultItemCmd.Parameters.AddWithValue("@dateSynced", item.DateSynced.Value.ToUniversalTime().ToString("u"));
                        updateVaultItemCmd.Parameters.AddWithValue("@oldUuid", oldUuid);
                        updateVaultItemCmd.ExecuteNonQuery();

                        updateRelatedItemsCmd.Transaction = transaction;
                        updateRelatedItemsCmd.CommandText = $"UPDATE {Tables.VaultItems} SET {Columns.VaultItems.PreviousUuid}=@uuid WHERE {Columns.VaultItems.PreviousUuid}=@oldUuid";
                        updateRelatedItemsCmd.Parameters.AddWithValue("@uuid", item.Uuid);
                        updateRelatedItemsCmd.Parameters.AddWithValue("@oldUuid", oldUuid);
                        updateRelatedItemsCmd.ExecuteNonQuery();

                        updatePendingDeletesCmd.Transaction = transaction;
                        updatePendingDeletesCmd.CommandText = $"UPDATE {Tables.PendingDeletes} SET {Columns.PendingDeletes.Uuid}=@uuid WHERE {Columns.PendingDeletes.Uuid}=@oldUuid";
                        updatePendingDeletesCmd.Parameters.AddWithValue("@uuid", item.Uuid);
                        updatePendingDeletesCmd.Parameters.AddWithValue("@oldUuid", oldUuid);
                        updatePendingDeletesCmd.ExecuteNonQuery();

                        transaction.Commit();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        // Rollback can itself throw; that error is only logged, so the Database
                        // failure is still returned.
                        try
                        {
                            transaction?.Rollback();
                        }
                        catch (SqliteException exception)
                        {
                            Logger.Log(exception);
                        }

                        return Result.Failure(ErrorType.Database);
                    }
                }
            }

            // Pairs the pre-sync item with one rebuilt from the API data and sends UpdateQuietly.
            if (notifiableItem != null)
            {
                VaultItemChanged?.Invoke(this,
                    VaultItemChangedEventArgs.UpdateQuietly(notifiableItem, VaultItemService.InstantiateVaultItem(item)));
            }

            return Result.Success();
        }

        /// <summary>
        /// Returns every pending delete row; with no ORDER BY, the order is whatever SQLite
        /// returns.
        /// </summary>
        public Result<List<PendingDelete>> GetPendingDeletes()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<List<PendingDelete>>.Failure(ErrorType.Locked);
            }

            var sql = $"SELECT {Columns.PendingDeletes.Uuid},{Columns.PendingDeletes.VaultUuid} FROM {Tables.PendingDeletes}";

            var results = new List<PendingDelete>();

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var item = new PendingDelete(reader.GetString(0), reader.GetString(1));
                                results.Add(item);
                            }
                        }

                        return Result<List<PendingDelete>>.Success(results);
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<List<PendingDelete>>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Any GetVault failure, NotFound or Database alike, leads to an insert. A failing write
        /// returns its error as a Result&lt;Vault&gt;; otherwise the same vault object is returned.
        /// </summary>
        public Result<Vault> UpdateOrInsertVault(Vault vault)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<Vault>.Failure(ErrorType.Locked);
            }

            var getVault = GetVault(vault.Uuid);
            var result = getVault.IsSuccess ? UpdateVault(vault) : InsertVault(vault);
            return !result.IsSuccess ? Result<Vault>.Failure(result.Error) : vault.WrapResult();
        }

        /// <summary>
        /// Both the uuid and the vault uuid must match; zero deleted rows give NotFound.
        /// </summary>
        public Result DeleteFromPendingDelete(string uuid, string vaultUuid)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var sql = $"DELETE FROM {Tables.PendingDeletes} WHERE {Columns.PendingDeletes.Uuid}=@uuid AND " +
                         $"{Columns.PendingDeletes.VaultUuid}=@vaultUuid";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", uuid);
                    cmd.Parameters.AddWithValue("@vaultUuid", vaultUuid);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            return Result.Failure(ErrorType.NotFound);
                        }

                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                    }

                    return Result.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Reads the row by uuid alone, then deletes by uuid and vault uuid in the same
        /// transaction. A row stored under another vault is found but not deleted, so the result is
        /// NotFound and nothing changes. No pending delete is recorded here, unlike
        /// DeleteVaultItem. The Remove event is raised only if VaultItemService can rebuild a
        /// VaultItem from the row read before the deletion.
        /// </summary>
        public Result DeleteVaultItemFromUuid(string uuid, string vaultUuid)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var selectSql = $"SELECT {Columns.VaultItems.All} FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            var deleteSql = $"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid AND " +
                         $"{Columns.VaultItems.VaultUuid}=@vaultUuid";
            ApiVaultItem vaultItem;
            
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var transaction = databaseConnection.BeginTransaction())
                {
                    using (var selectCmd = new SqliteCommand(selectSql, databaseConnection, transaction))
                    using (var deleteCmd = new SqliteCommand(deleteSql, databaseConnection, transaction))
                    {
                        selectCmd.Parameters.AddWithValue("@uuid", uuid);
                        
                        deleteCmd.Parameters.AddWithValue("@uuid", uuid);
                        deleteCmd.Parameters.AddWithValue("@vaultUuid", vaultUuid);
                        
                        try
                        {
                            using (var reader = selectCmd.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    vaultItem = new ApiVaultItem(reader.GetString(0), reader.GetString(1),
                                        reader.GetNullableString(2),
                                        reader.GetNullableString(3),
                                        reader.GetString(4),
                                        ParseNullableDate(reader.GetString(5)),
                                        reader.GetString(6),
                                        reader.GetNullableString(7));   
                                }
                                else
                                {
                                    return Result.Failure(ErrorType.NotFound);
                                }
                            }
                            // Zero rows here means the row belongs to another vault, since the
                            // select just found it; returning skips Commit.
                            if (deleteCmd.ExecuteNonQuery() != 1)
                            {
                                return Result.Failure(ErrorType.NotFound);
                            }
                            transaction.Commit();
                        }
                        catch (SqliteException e)
                        {
                            HandleSqliteException(e);
                            transaction.Rollback();
                            return Result.Failure(ErrorType.Database);
                        }
                    }
                }
            }

            VaultContentsChanged?.Invoke(this, EventArgs.Empty);

            var item = VaultItemService.InstantiateVaultItem(vaultItem);
            if ((item != null))
            {
                VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.Remove(item));
            }

            return Result.Success();
        }

        /// <summary>
        /// Rows VaultItemService cannot instantiate are left out; see SelectAllVaultItems.
        /// </summary>
        public Result<List<VaultItem>> GetVaultItems()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<List<VaultItem>>.Failure(ErrorType.Locked);
            }

            return SelectAllVaultItems();
        }

        /// <summary>
        /// Returns the rows as stored, without going through VaultItemService.
        /// </summary>
        public Result<List<ApiVaultItem>> GetApiVaultItems()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<List<ApiVaultItem>>.Failure(ErrorType.Locked);
            }

            return SelectAllApiVaultItems();
        }

        /// <summary>
        /// Filters in memory. An item counts as unsynced when its date_synced text did not parse,
        /// which includes the "" written for a null DateSynced.
        /// </summary>
        public Result<List<ApiVaultItem>> GetUnsyncedVaultItems()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<List<ApiVaultItem>>.Failure(ErrorType.Locked);
            }

            var getItemsResult = SelectAllApiVaultItems();
            if (!getItemsResult.IsSuccess)
            {
                return getItemsResult;
            }

            return Result<List<ApiVaultItem>>.Success(getItemsResult.Value.Where(vaultItem => vaultItem.DateSynced == null).ToList());
        }

        /// <summary>
        /// Maps each item uuid in the vault to whether its content column is non-empty; both NULL
        /// and "" give false. uuid is the primary key, so Dictionary.Add never meets a duplicate.
        /// </summary>
        public Result<Dictionary<string, bool>> GetVaultItemUuidsForVault(Vault vault)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<Dictionary<string, bool>>.Failure(ErrorType.Locked);
            }

            var sql = $"SELECT {Columns.VaultItems.Uuid}," +
                      $"{Columns.VaultItems.Content} FROM {Tables.VaultItems} WHERE {Columns.VaultItems.VaultUuid}=@vaultUuid";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        cmd.Parameters.AddWithValue("@vaultUuid", vault.Uuid);
                        using (var reader = cmd.ExecuteReader())
                        {
                            var dictionary = new Dictionary<string, bool>();

                            while (reader.Read())
                            {
                                dictionary.Add(reader.GetString(0),
                                    !string.IsNullOrEmpty(reader.GetNullableString(1)));
                            }

                            return dictionary.WrapResult();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<Dictionary<string, bool>>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Same row read as GetVaultItem but returns the raw ApiVaultItem, so rows VaultItemService
        /// cannot instantiate are still returned.
        /// </summary>
        public Result<ApiVaultItem> GetApiVaultItem(string uuid)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<ApiVaultItem>.Failure(ErrorType.Locked);
            }

            var sql = $"SELECT {Columns.VaultItems.All} FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        cmd.Parameters.AddWithValue("@uuid", uuid);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return new ApiVaultItem(reader.GetString(0), reader.GetString(1),
                                    reader.GetNullableString(2),
                                    reader.GetNullableString(3),
                                    reader.GetString(4),
                                    ParseNullableDate(reader.GetString(5)),
                                    reader.GetString(6),
                                    reader.GetNullableString(7)).WrapResult();
                            }

                            return Result<ApiVaultItem>.Failure(ErrorType.NotFound);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<ApiVaultItem>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Builds the VaultItem first, so the New event has a payload. When that fails, nothing is
        /// inserted and Database is returned.
        /// </summary>
        public Result InsertApiVaultItem(ApiVaultItem item)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            var vaultItem = VaultItemService.InstantiateVaultItem(item);
            if (vaultItem == null)
            {
                return Result.Failure(ErrorType.Database);
            }

            var insertResult = InsertVaultItemInternal(item);
            if (insertResult.IsSuccess)
            {
                VaultContentsChanged?.Invoke(this, EventArgs.Empty);
                VaultItemChanged?.Invoke(this, VaultItemChangedEventArgs.New(vaultItem));
            }

            return insertResult;
        }

        /// <summary>
        /// Gets PSL formatted checksum file
        /// </summary>
        public Result<string> GetPslChecksum()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<string>.Failure(ErrorType.Locked);
            }

            return SelectGeneralValue(GeneralTableKeys.PslChecksum);
        }

        /// <summary>
        /// Gets PSL formatted checksum file last modified date
        /// </summary>
        public Result<DateTime> GetPslLastModified()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<DateTime>.Failure(ErrorType.Locked);
            }

            // Reads date_modified, not the value. InsertGeneralValue stamps that column with the
            // UTC write time, so this is when the checksum was last stored. A NULL or unparseable
            // stamp gives DATABASE_ERROR_INVALID_LAST_SYNC.
            return SelectGeneralValueAndModified(GeneralTableKeys.PslChecksum).Map(v => ParseNullableDate(v.dateModified)).Then(d =>
                d.HasValue ? d.Value.WrapResult() : Result<DateTime>.Failure(ErrorType.DATABASE_ERROR_INVALID_LAST_SYNC));
        }
        /// <summary>
        /// Deserializes the stored JSON into Domains; a missing row fails in the lookup before any
        /// deserializing.
        /// </summary>
        public Result<Domains> GetDomainWhitelist()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result<Domains>.Failure(ErrorType.Locked);
            }

            return SelectGeneralValue(GeneralTableKeys.DomainWhitelist).Map(s =>  JsonConvert.DeserializeObject<Domains>(s));
        }

        /// <summary>
        /// Updates PSL formatted checksum file
        /// </summary>
        public Result UpdatePslChecksum(string checksum)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            return InsertGeneralValue(GeneralTableKeys.PslChecksum, checksum);
        }

        /// <summary>
        /// Updates the domain whitelist
        /// </summary>
        public Result UpdateDomainWhitelist(Domains whitelist)
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            // A null whitelist is bound as SQL NULL. The value column is NOT NULL with no default,
            // so INSERT OR REPLACE aborts and the call returns a Database failure.
            return InsertGeneralValue(GeneralTableKeys.DomainWhitelist, whitelist != null ? JsonConvert.SerializeObject(whitelist) : null);
        }

        /// <summary>
        /// Deletes PSL formatted checksum file
        /// </summary>
        public Result DeletePslChecksum()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            return DeleteGeneralValue(GeneralTableKeys.PslChecksum);
        }

        public Result DeleteDomainWhitelist()
        {
            if (VaultStatus == VaultStatus.Locked)
            {
                return Result.Failure(ErrorType.Locked);
            }

            return DeleteGeneralValue(GeneralTableKeys.DomainWhitelist);
        }
        #endregion

        #region internal functions

        /// <summary>
        /// Single insert with no transaction and no lock-state check; the public callers check
        /// VaultStatus first. Success means no SqliteException was thrown, and the affected row
        /// count is not examined. The encoding matches the bulk insert: null PreviousUuid and
        /// Content become NULL, and a null DateSynced becomes "".
        /// </summary>
        internal Result InsertVaultItemInternal(ApiVaultItem item)
        {
            var sql = $"INSERT INTO {Tables.VaultItems} ({Columns.VaultItems.All}) " +
                      $"VALUES (@uuid,@vaultUuid,@itemUuid,@previousUuid,@keyGenerator,@dateSynced,@metadata,@content)";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", item.Uuid);
                    cmd.Parameters.AddWithValue("@vaultUuid", item.VaultUuid);
                    cmd.Parameters.AddWithValue("@itemUuid", item.ItemUuid);
                    cmd.Parameters.AddWithValue("@previousUuid", item.PreviousUuid ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@keyGenerator", item.KeyGenerator);
                    cmd.Parameters.AddWithValue("@dateSynced",
                        item.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                    cmd.Parameters.AddWithValue("@metadata", item.Metadata);
                    cmd.Parameters.AddWithValue("@content", item.Content ?? (object)DBNull.Value);
                    try
                    {                            
                        cmd.ExecuteNonQuery();
                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                    }

                    return Result.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Converts to the API representation first; a null conversion returns Database without
        /// running any SQL.
        /// </summary>
        internal Result InsertVaultItemInternal(VaultItem item)
        {
            var apiItem = VaultItemService.ConvertToApiRepresentation(item);
            if (apiItem == null)
            {
                return Result.Failure(ErrorType.Database);
            }

            return InsertVaultItemInternal(apiItem);
        }

        /// <summary>
        /// Same single-row insert, but metadata and content come from the caller's encrypted data,
        /// serialized to JSON, instead of from the item.
        /// </summary>
        internal Result InsertVaultItemInternal(VaultItem item, EncryptedData metadata,
            EncryptedData content)
        {
            var sql =
                $"INSERT INTO {Tables.VaultItems} ({Columns.VaultItems.All})" +
                $"VALUES (@uuid,@vaultUuid,@itemUuid,@previousUuid,@keyGenerator,@dateSynced,@metadata,@content)";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", item.Uuid);
                    cmd.Parameters.AddWithValue("@vaultUuid", item.VaultUuid);
                    cmd.Parameters.AddWithValue("@itemUuid", item.ItemUuid);
                    cmd.Parameters.AddWithValue("@previousUuid", item.PreviousUuid ?? (object) DBNull.Value);
                    cmd.Parameters.AddWithValue("@keyGenerator", item.KeyGenerator);
                    cmd.Parameters.AddWithValue("@dateSynced", item.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                    cmd.Parameters.AddWithValue("@metadata", JsonConvert.SerializeObject(metadata));
                    cmd.Parameters.AddWithValue("@content", JsonConvert.SerializeObject(content) ?? (object) DBNull.Value);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                    }

                    return Result.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Removes the row by uuid only, records no pending delete and raises no events; zero rows
        /// gives NotFound.
        /// </summary>
        internal Result DeleteVaultItemInternal(VaultItem item)
        {
            var sql = $"DELETE FROM {Tables.VaultItems} WHERE {Columns.VaultItems.Uuid}=@uuid";
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", item.Uuid);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            return Result.Failure(ErrorType.NotFound);
                        }

                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                    }

                    return Result.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Plain insert, so a uuid that already exists violates the primary key and returns
        /// Database. A null DateSynced is stored as "".
        /// </summary>
        internal Result InsertVault(Vault vault)
        {
            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(
                    $"INSERT INTO {Tables.Vaults} ({Columns.Vaults.Uuid},{Columns.Vaults.Name},{Columns.Vaults.DateSynced}) " +
                    $"VALUES (@uuid,@name,@dateSynced)", databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@uuid", vault.Uuid);
                    cmd.Parameters.AddWithValue("@name", vault.Name);
                    cmd.Parameters.AddWithValue("@dateSynced", vault.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up one vault by uuid; the "" stored for a never-synced vault comes back as a null
        /// date through ParseNullableDate.
        /// </summary>
        internal Result<Vault> GetVault(string uuid)
        {
            var sql = $"SELECT {Columns.Vaults.Uuid},{Columns.Vaults.Name},{Columns.Vaults.DateSynced} FROM {Tables.Vaults} WHERE {Columns.Vaults.Uuid} = @uuid";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        cmd.Parameters.AddWithValue("@uuid", uuid);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return Result<Vault>.Success(new Vault(reader.GetString(0), reader.GetString(1),
                                    ParseNullableDate(reader.GetString(2))));
                            }

                            return Result<Vault>.Failure(ErrorType.NotFound);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<Vault>.Failure(ErrorType.Database);
                }
            }
        }


        /// <summary>
        /// Overwrites the name and date_synced; NotFound when no row has the uuid.
        /// </summary>
        internal Result UpdateVault(Vault vault)
        {
            var sql =
                $"UPDATE {Tables.Vaults} SET {Columns.Vaults.Name}=@name," +
                $"{Columns.Vaults.DateSynced}=@dateSynced WHERE {Columns.Vaults.Uuid}=@uuid";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@name", vault.Name);
                    cmd.Parameters.AddWithValue("@dateSynced", vault.DateSynced?.ToUniversalTime().ToString("u") ?? "");
                    cmd.Parameters.AddWithValue("@uuid", vault.Uuid);
                    try
                    {
                        if (cmd.ExecuteNonQuery() == 0)
                        {
                            return Result.Failure(ErrorType.NotFound);
                        }

                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }
        }

        /// <summary>
        /// Internal reader with no lock-state check; returns raw rows in the order SQLite gives
        /// them.
        /// </summary>
        internal Result<List<ApiVaultItem>> SelectAllApiVaultItems()
        {
            var sql = $"SELECT {Columns.VaultItems.All} FROM {Tables.VaultItems}";

            var results = new List<ApiVaultItem>();

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                results.Add(new ApiVaultItem(reader.GetString(0),
                                    reader.GetString(1),
                                    reader.GetNullableString(2),
                                    reader.GetNullableString(3),
                                    reader.GetString(4),
                                    ParseNullableDate(reader.GetString(5)),
                                    reader.GetString(6),
                                    reader.GetNullableString(7)));
                            }

                            return results.WrapResult();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<List<ApiVaultItem>>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Rows that InstantiateVaultItem returns null for are dropped without any failure, so the
        /// list can be shorter than the table.
        /// </summary>
        internal Result<List<VaultItem>> SelectAllVaultItems()
        {
            var sql = $"SELECT {Columns.VaultItems.All} FROM {Tables.VaultItems}";

            var results = new List<VaultItem>();

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                var item = VaultItemService.InstantiateVaultItem(reader.GetString(0),
                                    reader.GetString(1),
                                    reader.GetNullableString(2),
                                    reader.GetNullableString(3),
                                    reader.GetString(4),
                                    ParseNullableDate(reader.GetString(5)),
                                    reader.GetString(6),
                                    reader.GetNullableString(7));
                                if (item != null)
                                {
                                    results.Add(item);
                                }
                            }

                            return results.WrapResult();
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<List<VaultItem>>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Returns null for null, "" or any text DateTime.TryParse rejects under the current
        /// culture. Stored values use the "u" pattern with a trailing Z, so TryParse returns them
        /// converted to local time. Writers call ToUniversalTime before formatting, which keeps the
        /// instant across a round trip.
        /// </summary>
        internal DateTime? ParseNullableDate(string dateString)
        {
            var result = DateTime.TryParse(dateString, out DateTime date);
            if (result == false)
            {
                return null;
            }

            return date;
        }

        /// <summary>
        /// Registered with the encryption service in the constructor. LockVault runs on the thread
        /// pool, so the caller does not wait for the connection lock or the keyring wipe.
        /// </summary>
        internal void HandleVaultLockCallback()
        {
            Task.Run(() => LockVault());
        }

        #endregion

        #region generalInterface

        /// <summary>
        /// Returns the value and date_modified of one general row, either of which may be null; a
        /// missing key gives NotFound.
        /// </summary>
        internal Result<(string viewValue, string dateModified)> SelectGeneralValueAndModified(string key)
        {
            var sql = $"SELECT {Columns.General.Key},{Columns.General.Value}," +
                      $"{Columns.General.DateModified} FROM {Tables.General} " +
                      $"WHERE {Columns.General.Key}=@key";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                try
                {
                    using (var cmd = new SqliteCommand(sql, databaseConnection))
                    {
                        cmd.Parameters.AddWithValue("@key", key);
                        using (var reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                return (reader.GetNullableString(1), reader.GetNullableString(2)).WrapResult();
                            }

                            return Result<(string viewValue, string dateModified)>.Failure(ErrorType.NotFound);
                        }
                    }
                }
                catch (SqliteException e)
                {
                    HandleSqliteException(e);
                    return Result<(string viewValue, string dateModified)>.Failure(ErrorType.Database);
                }
            }
        }

        /// <summary>
        /// Keeps only the value half of the pair read by SelectGeneralValueAndModified.
        /// </summary>
        internal Result<string> SelectGeneralValue(string key)
        {
            return SelectGeneralValueAndModified(key).Map(t => t.viewValue);
        }

        /// <summary>
        /// INSERT OR REPLACE on the key primary key makes this an upsert: writing one key twice
        /// leaves a single row with the later value. date_modified is reset to the current UTC time
        /// on every write.
        /// </summary>
        internal Result InsertGeneralValue(string key, string value)
        {
            var sql =
                $"INSERT OR REPLACE INTO {Tables.General} ({Columns.General.All}) " +
                $"VALUES (@key,@value,@date);";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@key", key);
                    cmd.Parameters.AddWithValue("@value", value ?? (object) DBNull.Value);
                    cmd.Parameters.AddWithValue("@date", DateTime.UtcNow.ToString("u"));
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }
        }

        /// <summary>
        /// Succeeds even when no row has the key, because the deleted count is not checked.
        /// </summary>
        internal Result DeleteGeneralValue(string key)
        {
            var sql = $"DELETE FROM {Tables.General} WHERE {Columns.General.Key}=@key;";

            lock (_connectionLock)
            {
                var databaseConnection = DatabaseConnection;
                using (var cmd = new SqliteCommand(sql, databaseConnection))
                {
                    cmd.Parameters.AddWithValue("@key", key);
                    try
                    {
                        cmd.ExecuteNonQuery();
                        return Result.Success();
                    }
                    catch (SqliteException e)
                    {
                        HandleSqliteException(e);
                        return Result.Failure(ErrorType.Database);
                    }
                }
            }
        }

        #endregion

        #region timeoutLogic

        /// <summary>
        /// Reacts only to the two inactive-lock settings. It recomputes VaultTimeout, pushes it to
        /// the keyring and restarts the idle cycle, without checking whether the vault is unlocked.
        /// </summary>
        private void SettingsServiceOnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(SettingsService.InactiveLockTime)) ||
                args.PropertyName.Equals(nameof(SettingsService.InactiveLock)))
            {
                VaultTimeout = SettingsService.InactiveLock ? SettingsService.InactiveLockTime : TimeSpan.Zero;
                ResetKeyringTimeout();
                ResetInactivityTimer();
            }
        }

        /// <summary>
        /// Does nothing when inactive lock is off or the timeout is zero. Otherwise it clears
        /// HasRecentActivity and waits ten seconds on a fresh token; the continuation runs only if
        /// the delay completed, so a cancelled cycle does nothing. Recent activity extends the
        /// keyring timeout. No activity with idle time of at least VaultTimeout locks the vault and
        /// ends the loop. Every other case calls this method again to schedule the next cycle.
        /// </summary>
        private void StartInactivityTimer()
        {
            if (!SettingsService.InactiveLock || VaultTimeout.Equals(TimeSpan.Zero))
            {
                return;
            }

            HasRecentActivity = false;

            InactivityCancellationTokenSource?.Dispose();
            InactivityCancellationTokenSource = new CancellationTokenSource();

            Task.Delay(INACTIVITY_CHECK_INTERVAL, InactivityCancellationTokenSource.Token).ContinueWith(t =>
            {
                if (HasRecentActivity)
                {
                    ResetKeyringTimeout();
                }
                else
                {
                    // Example: VaultTimeout 2 minutes, no activity this cycle, and the last
                    // activity 125 s ago: 125 ≥ 120, so the vault locks. At 115 s another cycle
                    // would be scheduled instead.
                    if (DateTime.Now.Subtract(LastActivityTime) >= VaultTimeout)
                    {
                        LockVault();
                        return;
                    }
                }

                StartInactivityTimer();
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        /// <summary>
        /// Cancel comes before Dispose, so the pending delay ends as cancelled and its
        /// OnlyOnRanToCompletion continuation is skipped. Setting the source to null makes repeated
        /// calls do nothing.
        /// </summary>
        private void CancelInactivityTimer()
        {
            InactivityCancellationTokenSource?.Cancel();
            InactivityCancellationTokenSource?.Dispose();
            InactivityCancellationTokenSource = null;
        }

        /// <summary>
        /// Sends VaultTimeout to the encryption service in whole seconds, truncated: 90.9 s becomes
        /// 90, and a disabled lock sends 0. A failure is logged and returned, and the callers in
        /// this class do not act on it.
        /// </summary>
        private Result ResetKeyringTimeout()
        {
            Logger.Log($"Reset vault timeout");
            var result = EncryptionService.ChangeKeyringTimeout((int) VaultTimeout.TotalSeconds);
            if (!result.IsSuccess)
            {
                Logger.Log("VaultService: error resetting vault timeout", LogLevel.Error);
            }

            return result;
        }

        #endregion
    }
}
