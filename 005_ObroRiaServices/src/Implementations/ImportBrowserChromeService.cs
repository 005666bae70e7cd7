using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Models.Import;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Reads the saved logins of every Chrome profile ("Login Data" in each folder of Chrome's
    /// user data). Passwords marked "v10"/"v11" are AES-256-GCM under the key that "Local State"
    /// keeps protected by Windows DPAPI; older ones are DPAPI blobs themselves. A password that
    /// can't be decrypted (no DPAPI off Windows, or Chrome's app-bound "v20" passwords) leaves the
    /// login without it, marked as an import error.
    /// </summary>
    public class ImportBrowserChromeService : IBrowserImportService
    {
        private static readonly DateTime ChromeEpoch = new DateTime(1601, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private const int NonceLength = 12;

        public string BrowserName => "Chrome";

        private IVaultInternal VaultService { get; }
        private ILoggerService Logger { get; }
        private ImportItemBuilder Builder { get; }

        private static string UserDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data");

        public ImportBrowserChromeService(IAppConfiguration appConfiguration, IVaultInternal vaultService, IVaultItemService vaultItemService, IPasswordService passwordService,
            IHostResolverService hostResolver, ILoggerService logger)
        {
            VaultService = vaultService;
            Logger = logger;
            Builder = new ImportItemBuilder(vaultItemService, passwordService, hostResolver);
        }

        public Result<List<ImportItem>> Import()
        {
            if (!Directory.Exists(UserDataPath))
            {
                return Result<List<ImportItem>>.Failure(ErrorType.NotFound);
            }

            var vaultUuid = ImportItemBuilder.TargetVaultUuid(VaultService);
            if (!vaultUuid.IsSuccess)
            {
                return Result<List<ImportItem>>.Failure(vaultUuid.Error);
            }

            var key = ReadPasswordKey();
            var items = new List<ImportItem>();
            foreach (var loginData in Directory.GetDirectories(UserDataPath).Select(d => Path.Combine(d, "Login Data")).Where(File.Exists))
            {
                try
                {
                    items.AddRange(BrowserDatabase.Read(loginData, connection => ReadLogins(connection, key, vaultUuid.Value)));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SqliteException)
                {
                    Logger.Log(e);
                }
            }

            Logger.Log($"ImportBrowserChromeService: read {items.Count} logins");
            return items.WrapResult();
        }

        private List<ImportItem> ReadLogins(SqliteConnection connection, byte[] key, string vaultUuid)
        {
            var items = new List<ImportItem>();
            using (var command = new SqliteCommand("SELECT origin_url, username_value, password_value, date_created FROM logins WHERE blacklisted_by_user = 0", connection))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    var password = reader.IsDBNull(2) ? "" : DecryptPassword((byte[])reader[2], key);
                    var microseconds = reader.IsDBNull(3) ? 0 : reader.GetInt64(3);
                    var login = Builder.Login(vaultUuid, null, reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1), password ?? "", null, null,
                        microseconds > 0 ? ChromeEpoch.AddTicks(microseconds * 10) : (DateTime?)null, null);
                    if (login != null)
                    {
                        items.Add(new ImportLoginItem(login, BrowserName, password == null));
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// The plain password, or null when it can't be decrypted here.
        /// </summary>
        private string DecryptPassword(byte[] value, byte[] key)
        {
            try
            {
                var prefix = value.Length >= 3 ? Encoding.ASCII.GetString(value, 0, 3) : "";
                if (prefix == "v10" || prefix == "v11")
                {
                    if (key == null || value.Length < 3 + NonceLength)
                    {
                        return null;
                    }

                    var cipher = new GcmBlockCipher(new AesEngine());
                    cipher.Init(false, new AeadParameters(new KeyParameter(key), 128, value.Skip(3).Take(NonceLength).ToArray()));
                    var data = value.Skip(3 + NonceLength).ToArray();
                    var plain = new byte[cipher.GetOutputSize(data.Length)];
                    var length = cipher.ProcessBytes(data, 0, data.Length, plain, 0);
                    length += cipher.DoFinal(plain, length);
                    return Encoding.UTF8.GetString(plain, 0, length);
                }

                // "v20" passwords need Chrome's own elevation service.
                return prefix == "v20" ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(value, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception e) when (e is CryptographicException || e is InvalidCipherTextException || e is PlatformNotSupportedException)
            {
                Logger.Log($"ImportBrowserChromeService: a password could not be decrypted: {e.Message}", LogLevel.Warn);
                return null;
            }
        }

        /// <summary>
        /// Local State's "os_crypt.encrypted_key": "DPAPI" followed by the DPAPI-protected AES
        /// key; null when there is none or it can't be unprotected here.
        /// </summary>
        private byte[] ReadPasswordKey()
        {
            try
            {
                var localState = JObject.Parse(File.ReadAllText(Path.Combine(UserDataPath, "Local State")));
                var encryptedKey = Convert.FromBase64String((string)localState["os_crypt"]?["encrypted_key"] ?? "");
                if (encryptedKey.Length <= 5 || Encoding.ASCII.GetString(encryptedKey, 0, 5) != "DPAPI")
                {
                    return null;
                }

                return ProtectedData.Unprotect(encryptedKey.Skip(5).ToArray(), null, DataProtectionScope.CurrentUser);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException || e is FormatException
                                      || e is CryptographicException || e is PlatformNotSupportedException)
            {
                Logger.Log($"ImportBrowserChromeService: no password key: {e.Message}", LogLevel.Warn);
                return null;
            }
        }
    }
}
