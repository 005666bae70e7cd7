using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Models.Import;
using ObroRia.Models.Network;
using ObroRia.Models.Passwords;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.Comparers;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Tests.App;
using Org.BouncyCastle.Asn1;
using Xunit;

namespace ObroRia.Tests
{
    // The vault's storage jobs, through the services as the app joins them.
    public class VaultJobTests : IDisposable
    {
        private readonly string _apiRoot = Environment.GetEnvironmentVariable("OBRORIA_API_ROOT");
        private Device _device;

        private static DisposableString Password(string text = "correct horse 1") => new DisposableString(Encoding.UTF8.GetBytes(text));

        /// <summary>
        /// A new account with its vault open, in the order of 007's CreateAccountViewModel: the
        /// account, the login, the local database, the unlock and the default vault. The vault's
        /// jobs then run offline: the sync that each change starts fails at once rather than
        /// renaming the items it sends (the sync is a job of its own). It returns once the sync
        /// that the unlock starts a second later is over.
        /// </summary>
        private async Task<Device> NewAccountWithVault()
        {
            Assert.False(string.IsNullOrEmpty(_apiRoot), "the tests need the API server stand-in");
            var device = _device = new Device();
            var email = Device.NewEmail();
            var services = device.Services;
            Assert.True((await services.AuthenticationService.CreateAccountAsync(email, Password())).IsSuccess);
            Assert.True((await services.AuthenticationService.LoginAsync(email, Password(), null, false)).IsSuccess);
            Assert.True(Vault(device).CreateDB().IsSuccess);
            Assert.True(Vault(device).UnlockVault(Password()).IsSuccess);
            Assert.True(Vault(device).CreateVault("Default").IsSuccess);
            Environment.SetEnvironmentVariable("OBRORIA_API_ROOT", "http://127.0.0.1:9");
            await Task.Delay(1200);
            Settle(device);
            return device;
        }

        /// <summary>
        /// Waits for the sync that the vault's last change started: a vault that locks under a
        /// running sync makes the sync throw on its own thread, which ends the process.
        /// </summary>
        private static void Settle(Device device) =>
            SpinWait.SpinUntil(() => device.Services.SyncService.SyncStatus != SyncStatus.Syncing, 30000);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("OBRORIA_API_ROOT", _apiRoot);
            if (_device != null)
            {
                Settle(_device);
                // Locked, a later sync stops before it reads the vault.
                _device.Services.VaultService.LockVault();
                _device.Dispose();
            }
        }

        /// <summary>The vault service as the app's search, import and export services take it.</summary>
        private static IVaultInternal Vault(Device device) => (IVaultInternal)device.Services.VaultService;

        /// <summary>A new login of the vault, built as LoginItemDetailViewModel builds one.</summary>
        private static LoginItem NewLogin(Device device, string name, string website, string password)
        {
            var keyGenerator = Guid.NewGuid().ToString();
            var content = device.Services.VaultItemService.EncryptContent(new DecryptedLoginItemContent(password, null, "notes of " + name), keyGenerator);
            return new LoginItem(Guid.NewGuid().ToString(), Vault(device).GetVaults().Value.First().Uuid, Guid.NewGuid().ToString(), null,
                keyGenerator, new LoginItemMetadata(website, username: "alice", name: name), (LoginItemContent)content);
        }

        // Logins are added, edited, trashed, restored and deleted (the second delete of an
        // item never synced once failed: both were queued for the server under an empty uuid).
        [Fact]
        public async Task LoginItemIsAddedEditedTrashedRestoredAndDeleted()
        {
            var device = await NewAccountWithVault();
            var vault = Vault(device);
            var vaultItems = device.Services.VaultItemService;

            foreach (var name in new[] { "GitHub", "GitLab" })
            {
                var added = NewLogin(device, name, "https://" + name.ToLower() + ".com", "pw-1");
                Assert.True(vault.InsertVaultItem(added).IsSuccess);
                // The edit, as LoginItemDetailViewModel saves one: a new record of the same item.
                var content = vaultItems.EncryptContent(new DecryptedLoginItemContent(vaultItems.DecryptLoginItem(added), "pw-2"), added.KeyGenerator);
                var edited = new LoginItem(Guid.NewGuid().ToString(), added.VaultUuid, added.ItemUuid, added.Uuid, added.KeyGenerator,
                    new LoginItemMetadata(added.LoginMetadata, username: "bob"), (LoginItemContent)content);
                Assert.True(vault.UpdateVaultItem(edited, added).IsSuccess);

                var stored = (LoginItem)vault.GetVaultItems().Value.Single(i => i.Name == name);
                Assert.Equal(("bob", "pw-2", "notes of " + name), (stored.LoginMetadata.Username, vaultItems.DecryptLoginItem(stored).Password, vaultItems.DecryptLoginItem(stored).Notes));

                Assert.True(vault.TrashVaultItem(stored).Value.Metadata.IsTrashed);
                var trashed = vault.GetVaultItems().Value.Single(i => i.Name == name);
                Assert.True(trashed.Metadata.IsTrashed);
                Assert.True(vault.RestoreVaultItem(trashed).IsSuccess);
                var restored = vault.GetVaultItems().Value.Single(i => i.Name == name);
                Assert.False(restored.Metadata.IsTrashed);

                Assert.True(vault.DeleteVaultItem(restored).IsSuccess);
            }

            Assert.Empty(vault.GetVaultItems().Value);

            // The list's trash command trashes the others when one item could not be decrypted.
            var kept = NewLogin(device, "Kept", "https://kept.com", "pw");
            var unreadable = NewLogin(device, "Unreadable", "https://unreadable.com", "pw");
            Assert.True(vault.InsertVaultItem(kept).IsSuccess && vault.InsertVaultItem(unreadable).IsSuccess);
            var withoutContent = new LoginItem(unreadable.Uuid, unreadable.VaultUuid, unreadable.ItemUuid, null, unreadable.KeyGenerator, unreadable.LoginMetadata, null);
            Assert.False(vault.BulkTrashVaultItem(new List<VaultItem> { kept, withoutContent }).IsSuccess);
            Assert.Equal(new[] { ("Kept", true), ("Unreadable", false) }, vault.GetVaultItems().Value.OrderBy(i => i.Name).Select(i => (i.Name, i.Metadata.IsTrashed)));
        }

        // The list is searched, ranked and sorted, and follows the vault's changes.
        [Fact]
        public async Task SearchRanksStoredItemsAndFollowsVaultChanges()
        {
            var device = await NewAccountWithVault();
            var vault = Vault(device);
            foreach (var (name, website) in new[] { ("My git", "https://example.com"), ("GitHub", "https://github.com"), ("Bank", "https://bank.example") })
            {
                Assert.True(vault.InsertVaultItem(NewLogin(device, name, website, "pw")).IsSuccess);
            }

            // The app builds the interactor on its UI thread, whose context takes its events.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var interactor = device.Services.VaultItemInteractor;
            SynchronizationContext.SetSynchronizationContext(context);
            var results = interactor.SetQuery("git");
            results.Sort(new MostRelevantComparer());
            Assert.Equal(new[] { "GitHub", "My git" }, results.Select(r => r.Item.Name));

            var changes = new List<(VaultItemChangeType, string)>();
            interactor.VaultItemChanged += (sender, e) => changes.Add((e.Type, e.Item?.Name));
            Assert.True(vault.InsertVaultItem(NewLogin(device, "Gitter", "https://gitter.im", "pw")).IsSuccess);
            Assert.True(vault.InsertVaultItem(NewLogin(device, "Mail", "https://mail.example", "pw")).IsSuccess);
            Assert.True(vault.TrashVaultItem(results[0].Item).IsSuccess);
            Assert.Contains((VaultItemChangeType.NewItem, "Gitter"), changes);
            Assert.Contains((VaultItemChangeType.RemoveItem, "GitHub"), changes);
            Assert.DoesNotContain(changes, c => c.Item2 == "Mail");
        }

        // A CSV file's logins, cards and notes (columns found by name) are imported into the
        // vault, as the import page stores them; a file with none of the known columns is refused
        // rather than read as empty items.
        [Fact]
        public async Task CsvFileIsImportedIntoTheVault()
        {
            var device = await NewAccountWithVault();
            var services = device.Services;
            var path = Path.Combine(device.DataHome, "import.csv");
            File.WriteAllText(path, "Name,URL,Username,Password,Note,Card Number,Cardholder,Expiry Month,Expiry Year\n" +
                "GitHub,https://github.com/login,alice,s3cr3t,\"two\nlines\",,,,\n" +
                ",https://mail.example.co.uk,bob,\"p,w\",,,,,\n" +
                "Visa card,,,,,4111 1111 1111 1111,Alice A,7,2030\n" +
                "Shopping,,,,milk,,,,\n");

            var imported = services.ImportService.ImportCsv(path).Value;
            Assert.Equal(new[] { "GitHub", "Example.co.uk", "Visa card", "Shopping" }, imported.Select(i => i.PrimaryField));
            Assert.Equal(new[] { "alice", "bob", "•••• 1111", "milk" }, imported.Select(i => i.SecondaryField));
            Assert.True(Vault(device).BulkInsertVaultItem(imported.Select(i => i.VaultItem).ToList()).IsSuccess);

            var stored = Vault(device).GetVaultItems().Value;
            var vaultItems = services.VaultItemService;
            Assert.Equal(new[] { ("p,w", ""), ("s3cr3t", "two\nlines") },
                stored.OfType<LoginItem>().OrderBy(i => i.Name).Select(i => vaultItems.DecryptLoginItem(i)).Select(c => (c.Password, c.Notes)));
            var card = stored.OfType<CreditCardItem>().Single();
            var cardContent = vaultItems.DecryptCreditCard(card);
            Assert.Equal(("visa", "Alice A", 7, 2030), (card.CreditCardMetadata.CardTypeName, cardContent.Cardholder, cardContent.ExpiryMonth, cardContent.ExpiryYear));
            Assert.Equal("milk", vaultItems.DecryptNoteItem(stored.OfType<NoteItem>().Single()).Notes);

            File.WriteAllText(path, "colour,size\nred,10\n");
            Assert.Equal(ErrorType.ImportUnknownFileType, services.ImportService.ImportCsv(path).Error.Type);
        }

        // The logins saved by Chrome (key under DPAPI) and Firefox (no primary password)
        // are read from their profile folders.
        [Fact]
        public async Task ChromeAndFirefoxLoginsAreImported()
        {
            var configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Firefox's profiles (and the DPAPI stand-in's key) are under ApplicationData, XDG_CONFIG_HOME here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "obroria-tests", Guid.NewGuid().ToString("N"))).FullName);
            try
            {
                var device = await NewAccountWithVault();
                WriteChromeProfile(Path.Combine(device.DataHome, "Google", "Chrome", "User Data"));
                WriteFirefoxProfile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles", "abc.default-release"));

                var imported = device.Services.ImportService.BrowserImport().Value.Cast<ImportLoginItem>()
                    .Select(i => (i.Source, i.LoginItem.LoginMetadata.Website, i.SecondaryField, device.Services.VaultItemService.DecryptLoginItem(i.LoginItem).Password, i.ImportError));
                Assert.Equal(new[] { ("Chrome", "https://chrome.example/login", "carol", "chrome-pw", false), ("Firefox", "https://firefox.example", "dave", "firefox-pw", false) }, imported);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
        }

        private static void WriteChromeProfile(string userData)
        {
            var key = RandomNumberGenerator.GetBytes(32);
            Directory.CreateDirectory(Path.Combine(userData, "Default"));
            var protectedKey = Encoding.ASCII.GetBytes("DPAPI").Concat(ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser)).ToArray();
            File.WriteAllText(Path.Combine(userData, "Local State"), new JObject { ["os_crypt"] = new JObject { ["encrypted_key"] = Convert.ToBase64String(protectedKey) } }.ToString());

            var nonce = RandomNumberGenerator.GetBytes(12);
            var plain = Encoding.UTF8.GetBytes("chrome-pw");
            var (cipher, tag) = (new byte[plain.Length], new byte[16]);
            using (var gcm = new AesGcm(key, 16))
            {
                gcm.Encrypt(nonce, plain, cipher, tag);
            }

            Sql(Path.Combine(userData, "Default", "Login Data"),
                "CREATE TABLE logins (origin_url TEXT, username_value TEXT, password_value BLOB, date_created INTEGER, blacklisted_by_user INTEGER);" +
                "INSERT INTO logins VALUES ('https://chrome.example/login', 'carol', $p, 13300000000000000, 0), ('https://never.example', 'x', NULL, 0, 1);",
                Encoding.ASCII.GetBytes("v10").Concat(nonce).Concat(cipher).Concat(tag).ToArray());
        }

        /// <summary>
        /// A Firefox profile without a primary password: key4.db holds the password check and the
        /// logins key as NSS's PBES2 entries (PBKDF2-SHA256, AES-256-CBC, the IV without its 04 0E),
        /// and logins.json the fields encrypted with that key.
        /// </summary>
        private static void WriteFirefoxProfile(string profile)
        {
            Directory.CreateDirectory(profile);
            var globalSalt = RandomNumberGenerator.GetBytes(20);
            var loginsKey = RandomNumberGenerator.GetBytes(32);
            byte[] Pbes2(byte[] plain)
            {
                var salt = RandomNumberGenerator.GetBytes(32);
                var iv = new byte[] { 4, 14 }.Concat(RandomNumberGenerator.GetBytes(14)).ToArray();
                var key = Rfc2898DeriveBytes.Pbkdf2(SHA1.HashData(globalSalt), salt, 1000, HashAlgorithmName.SHA256, 32);
                var kdf = new DerSequence(new DerObjectIdentifier("1.2.840.113549.1.5.12"),
                    new DerSequence(new DerOctetString(salt), new DerInteger(1000), new DerInteger(32), new DerSequence(new DerObjectIdentifier("1.2.840.113549.2.9"))));
                var cipher = new DerSequence(new DerObjectIdentifier("2.16.840.1.101.3.4.1.42"), new DerOctetString(iv.Skip(2).ToArray()));
                return new DerSequence(new DerSequence(new DerObjectIdentifier("1.2.840.113549.1.5.13"), new DerSequence(kdf, cipher)),
                    new DerOctetString(AesCbc(key, iv, plain))).GetDerEncoded();
            }

            string Field(string text)
            {
                var iv = RandomNumberGenerator.GetBytes(16);
                return Convert.ToBase64String(new DerSequence(new DerOctetString(new byte[16]),
                    new DerSequence(new DerObjectIdentifier("2.16.840.1.101.3.4.1.42"), new DerOctetString(iv)),
                    new DerOctetString(AesCbc(loginsKey, iv, Encoding.UTF8.GetBytes(text)))).GetDerEncoded());
            }

            var path = Path.Combine(profile, "key4.db");
            Sql(path, "CREATE TABLE metaData (id TEXT PRIMARY KEY, item1, item2); CREATE TABLE nssPrivate (id INTEGER PRIMARY KEY, a11 BLOB, a102 BLOB);" +
                "INSERT INTO metaData VALUES ('password', $s, $c);", globalSalt, Pbes2(Encoding.ASCII.GetBytes("password-check")));
            Sql(path, "INSERT INTO nssPrivate (a11, a102) VALUES ($k, $i);", Pbes2(loginsKey), new byte[] { 0xF8, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1 });
            File.WriteAllText(Path.Combine(profile, "logins.json"), new JObject
            {
                ["logins"] = new JArray(new JObject
                {
                    ["hostname"] = "https://firefox.example",
                    ["encryptedUsername"] = Field("dave"),
                    ["encryptedPassword"] = Field("firefox-pw"),
                    ["timeCreated"] = 1600000000000,
                    ["timePasswordChanged"] = 1600000000000,
                }),
            }.ToString());
        }

        private static byte[] AesCbc(byte[] key, byte[] iv, byte[] plain)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            return aes.EncryptCbc(plain, iv);
        }

        /// <summary>Runs SQL on a plain SQLite file, the blobs bound in order to its parameters.</summary>
        private static void Sql(string path, string sql, params byte[][] blobs)
        {
            using var connection = new SqliteConnection($"Data Source={path};Pooling=False");
            connection.Open();
            using var command = new SqliteCommand(sql, connection);
            foreach (var (name, blob) in Regex.Matches(sql, @"\$\w").Select(m => m.Value).Distinct().Zip(blobs))
            {
                command.Parameters.AddWithValue(name, (object)blob ?? DBNull.Value);
            }

            command.ExecuteNonQuery();
        }

        // The backup kit is a PDF holding the QR code of the account's new-device key.
        [Fact]
        public async Task BackupKitIsAPdfWithTheNewDeviceKeyQRCode()
        {
            var device = await NewAccountWithVault();
            var account = device.Services.AccountInfoService;
            var (pdf, qrCode) = (Path.Combine(device.DataHome, "kit.pdf"), Path.Combine(device.DataHome, "kit.png"));

            // As OnboardingBackupKitViewModel.GenerateBackupKit does.
            var newDeviceInfo = new NewDeviceInfo(account.GetCurrentAccount(), account.GetNewDeviceKey());
            Assert.True(device.Services.QRCodeService.GenerateQRCode(JsonConvert.SerializeObject(newDeviceInfo), qrCode, 333, 333, 2).IsSuccess);
            device.Services.BackupKitService.Generate(newDeviceInfo.Email, newDeviceInfo.NewDeviceKey, pdf, qrCode);

            var text = Encoding.Latin1.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF", text);
            Assert.Matches(@"/Subtype\s*/Image", text);
        }

        // An older version's vault file is moved into the vault on the first unlock (a
        // locked vault once kept its file open, so the unlock wrote to the moved file).
        [Fact]
        public async Task LegacyVaultIsMigratedOnUnlock()
        {
            var device = await NewAccountWithVault();
            var vault = Vault(device);
            var login = NewLogin(device, "GitHub", "https://github.com", "legacy-pw");
            Assert.True(vault.InsertVaultItem(login).IsSuccess);
            Settle(device);
            Assert.True(vault.LockVault().IsSuccess);
            // The legacy vault file has the same tables, keyed with the same stored database key.
            var folder = device.Services.AppConfiguration.AppDataPath;
            File.Move(Path.Combine(folder, "bear_brain"), Path.Combine(folder, "vault.db.good"));
            // A legacy file that cannot be read fails the unlock, and the next unlock tries again.
            File.WriteAllText(Path.Combine(folder, "vault.db"), "not a vault");
            Assert.False(vault.UnlockVault(Password()).IsSuccess);
            Assert.False(File.Exists(Path.Combine(folder, "bear_brain")));
            File.Move(Path.Combine(folder, "vault.db.good"), Path.Combine(folder, "vault.db"), true);

            Assert.True(vault.UnlockVault(Password()).IsSuccess);

            Assert.Equal("Default", vault.GetVaults().Value.Single().Name);
            var migrated = (LoginItem)vault.GetVaultItems().Value.Single();
            Assert.Equal((login.Uuid, "legacy-pw"), (migrated.Uuid, device.Services.VaultItemService.DecryptLoginItem(migrated).Password));
            Assert.True(File.Exists(Path.Combine(folder, "bear_brain")));
        }
    }
}
