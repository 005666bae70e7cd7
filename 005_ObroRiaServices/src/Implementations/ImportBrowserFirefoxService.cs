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
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Reads the saved logins of every Firefox profile: logins.json holds them encrypted with the
    /// profile's key, which key4.db keeps encrypted (PBES2: PBKDF2-SHA256 and AES-256-CBC) under
    /// the primary password. Only profiles without a primary password can be read; older profiles
    /// whose key4.db uses the SHA-1/3DES scheme are not read either.
    /// </summary>
    public class ImportBrowserFirefoxService : IBrowserImportService
    {
        private const string Pbes2Oid = "1.2.840.113549.1.5.13";
        private const string TripleDesCbcOid = "1.2.840.113549.3.7";
        private const string Aes256CbcOid = "2.16.840.1.101.3.4.1.42";
        private const string PasswordCheck = "password-check";
        /// <summary>The CKA_ID under which key4.db keeps the key of logins.json.</summary>
        private static readonly byte[] LoginsKeyId = { 0xF8, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1 };

        public string BrowserName => "Firefox";

        private IVaultInternal VaultService { get; }
        private ILoggerService Logger { get; }
        private IStorageService StorageService { get; }
        private ImportItemBuilder Builder { get; }

        private static string ProfilesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox", "Profiles");

        public ImportBrowserFirefoxService(IAppConfiguration appConfiguration, IVaultInternal vaultService, IVaultItemService vaultItemService, IPasswordService passwordService,
            IHostResolverService hostResolver, ILoggerService logger, IStorageService storageService)
        {
            VaultService = vaultService;
            Logger = logger;
            StorageService = storageService;
            Builder = new ImportItemBuilder(vaultItemService, passwordService, hostResolver);
        }

        public Result<List<ImportItem>> Import()
        {
            if (!StorageService.DirectoryExists(ProfilesPath))
            {
                return Result<List<ImportItem>>.Failure(ErrorType.NotFound);
            }

            var vaultUuid = ImportItemBuilder.TargetVaultUuid(VaultService);
            if (!vaultUuid.IsSuccess)
            {
                return Result<List<ImportItem>>.Failure(vaultUuid.Error);
            }

            var items = new List<ImportItem>();
            foreach (var profile in Directory.GetDirectories(ProfilesPath))
            {
                var loginsPath = Path.Combine(profile, "logins.json");
                var keyPath = Path.Combine(profile, "key4.db");
                if (!StorageService.FileExists(loginsPath) || !StorageService.FileExists(keyPath))
                {
                    continue;
                }

                try
                {
                    var key = BrowserDatabase.Read(keyPath, ReadLoginsKey);
                    if (key == null)
                    {
                        Logger.Log($"ImportBrowserFirefoxService: {Path.GetFileName(profile)} has a primary password", LogLevel.Warn);
                        continue;
                    }

                    items.AddRange(ReadLogins(StorageService.ReadFile(loginsPath), key, vaultUuid.Value));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is SqliteException || e is JsonException
                                          || e is CryptographicException || e is NotSupportedException || e is InvalidCastException || e is ArgumentException)
                {
                    Logger.Log(e);
                }
            }

            Logger.Log($"ImportBrowserFirefoxService: read {items.Count} logins");
            return items.WrapResult();
        }

        private List<ImportItem> ReadLogins(string loginsJson, byte[] key, string vaultUuid)
        {
            var items = new List<ImportItem>();
            foreach (var login in (JObject.Parse(loginsJson)["logins"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var username = DecryptLoginField((string)login["encryptedUsername"], key);
                var password = DecryptLoginField((string)login["encryptedPassword"], key);
                var item = Builder.Login(vaultUuid, null, (string)login["hostname"], username, password ?? "", null, null,
                    FromUnixMilliseconds(login["timeCreated"]), FromUnixMilliseconds(login["timePasswordChanged"]));
                if (item != null)
                {
                    items.Add(new ImportLoginItem(item, BrowserName, username == null || password == null));
                }
            }

            return items;
        }

        /// <summary>
        /// The key of logins.json, or null when the primary password is not empty.
        /// </summary>
        private byte[] ReadLoginsKey(SqliteConnection connection)
        {
            byte[] globalSalt, check;
            using (var command = new SqliteCommand("SELECT item1, item2 FROM metaData WHERE id = $id", connection))
            {
                command.Parameters.AddWithValue("$id", "password");
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read())
                    {
                        throw new NotSupportedException("key4.db has no password entry");
                    }

                    globalSalt = (byte[])reader[0];
                    check = (byte[])reader[1];
                }
            }

            try
            {
                if (Encoding.ASCII.GetString(DecryptPbes2(check, globalSalt)) != PasswordCheck)
                {
                    return null;
                }
            }
            catch (CryptographicException)
            {
                // Another password than the empty one leaves bad padding.
                return null;
            }

            using (var command = new SqliteCommand("SELECT a11 FROM nssPrivate WHERE a102 = $id", connection))
            {
                command.Parameters.AddWithValue("$id", LoginsKeyId);
                var encryptedKey = command.ExecuteScalar() as byte[] ?? throw new NotSupportedException("key4.db has no logins key");
                return DecryptPbes2(encryptedKey, globalSalt);
            }
        }

        /// <summary>
        /// NSS's PBES2 entry: the password is SHA-1 of the global salt and the (empty) primary
        /// password, and the stored IV lacks its first two bytes, 04 0E.
        /// </summary>
        private static byte[] DecryptPbes2(byte[] der, byte[] globalSalt)
        {
            var entry = (Asn1Sequence)Asn1Object.FromByteArray(der);
            var algorithm = (Asn1Sequence)entry[0];
            if (((DerObjectIdentifier)algorithm[0]).Id != Pbes2Oid)
            {
                throw new NotSupportedException("key4.db uses an older scheme than PBES2");
            }

            var parameters = (Asn1Sequence)algorithm[1];
            var kdf = (Asn1Sequence)((Asn1Sequence)parameters[0])[1];
            var salt = ((Asn1OctetString)kdf[0]).GetOctets();
            var iterations = ((DerInteger)kdf[1]).IntValueExact;
            var keyLength = ((DerInteger)kdf[2]).IntValueExact;
            var iv = ((Asn1OctetString)((Asn1Sequence)parameters[1])[1]).GetOctets();

            byte[] password;
            using (var sha1 = SHA1.Create())
            {
                password = sha1.ComputeHash(globalSalt);
            }

            var generator = new Pkcs5S2ParametersGenerator(new Sha256Digest());
            generator.Init(password, salt, iterations);
            var key = ((KeyParameter)generator.GenerateDerivedMacParameters(keyLength * 8)).GetKey();

            using (var aes = Aes.Create())
            {
                return Decrypt(aes, key, iv.Length == 14 ? new byte[] { 0x04, 0x0E }.Concat(iv).ToArray() : iv, ((Asn1OctetString)entry[1]).GetOctets());
            }
        }

        /// <summary>
        /// A base64 DER entry of logins.json: key id, cipher (3DES-CBC or AES-256-CBC) with its IV,
        /// and the text; null when it can't be decrypted.
        /// </summary>
        private string DecryptLoginField(string value, byte[] key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return "";
            }

            try
            {
                var entry = (Asn1Sequence)Asn1Object.FromByteArray(Convert.FromBase64String(value));
                var cipher = (Asn1Sequence)entry[1];
                var iv = ((Asn1OctetString)cipher[1]).GetOctets();
                var data = ((Asn1OctetString)entry[2]).GetOctets();
                switch (((DerObjectIdentifier)cipher[0]).Id)
                {
                    case TripleDesCbcOid:
                        using (var des = TripleDES.Create())
                        {
                            return Encoding.UTF8.GetString(Decrypt(des, key.Take(24).ToArray(), iv, data));
                        }
                    case Aes256CbcOid:
                        using (var aes = Aes.Create())
                        {
                            return Encoding.UTF8.GetString(Decrypt(aes, key.Take(32).ToArray(), iv, data));
                        }
                    default:
                        return null;
                }
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException || e is InvalidCastException || e is ArgumentException || e is IOException)
            {
                Logger.Log($"ImportBrowserFirefoxService: a login field could not be decrypted: {e.Message}", LogLevel.Warn);
                return null;
            }
        }

        private static byte[] Decrypt(SymmetricAlgorithm algorithm, byte[] key, byte[] iv, byte[] data)
        {
            algorithm.Mode = CipherMode.CBC;
            algorithm.Padding = PaddingMode.PKCS7;
            using (var decryptor = algorithm.CreateDecryptor(key, iv))
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private static DateTime? FromUnixMilliseconds(JToken value)
        {
            return value?.Type == JTokenType.Integer ? DateTimeOffset.FromUnixTimeMilliseconds((long)value).UtcDateTime : (DateTime?)null;
        }
    }
}
