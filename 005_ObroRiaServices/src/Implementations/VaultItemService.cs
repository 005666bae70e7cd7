using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Models;
using ObroRia.Models.Encryption;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Builds, encrypts and decrypts vault items. Metadata and content are JSON encrypted with the
    /// item's key generator; stored and on the wire each is the JSON of its EncryptedData. An
    /// item whose content has not been fetched has null Content. Every change makes a new version:
    /// a new uuid, the old uuid as previous uuid, the same item uuid and key, and no sync date.
    /// Methods returning an item or content return null when it can't be built or decrypted.
    /// </summary>
    public class VaultItemService : IVaultItemService
    {
        private const int NoteHintLength = 50;

        private IEncryptionService EncryptionService { get; }
        private IPasswordService PasswordService { get; }
        private ILoggerService Logger { get; }
        private IHostResolverService HostResolver { get; }

        public VaultItemService(IEncryptionService encryptionService, IPasswordService passwordService, ILoggerService logger, IHostResolverService hostResolver)
        {
            EncryptionService = encryptionService;
            PasswordService = passwordService;
            Logger = logger;
            HostResolver = hostResolver;
        }

        public ApiVaultItem ConvertToApiRepresentation(VaultItem item)
        {
            var metadata = EncryptVaultItemMetadata(item);
            if (!metadata.IsSuccess)
            {
                return null;
            }

            var content = item.Content == null ? null : JsonConvert.SerializeObject(item.Content.EncryptedContent);
            return new ApiVaultItem(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced,
                JsonConvert.SerializeObject(metadata.Value), content);
        }

        public VaultItem InstantiateVaultItem(ApiVaultItem item)
        {
            return InstantiateVaultItem(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced, item.Metadata, item.Content);
        }

        public VaultItem InstantiateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, EncryptedData metadata, EncryptedData content)
        {
            return Instantiate(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced, metadata,
                content.Ciphertext == null ? (EncryptedData?)null : content);
        }

        public VaultItem InstantiateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, string metadata, string content)
        {
            try
            {
                return Instantiate(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced,
                    JsonConvert.DeserializeObject<EncryptedData>(metadata),
                    string.IsNullOrEmpty(content) ? (EncryptedData?)null : JsonConvert.DeserializeObject<EncryptedData>(content));
            }
            catch (JsonException e)
            {
                Logger.Log(e);
                return null;
            }
        }

        /// <summary>
        /// The extension's form of a whole item: its ids and key generator, with plain "metadata"
        /// and "content" objects; the content is encrypted with the item's key.
        /// </summary>
        public VaultItem InstantiateVaultItemFromBrowserJson(object item)
        {
            var json = ToJObject(item);
            var keyGenerator = (string)json?["keyGenerator"];
            var metadata = ReadMetadata(json?["metadata"] as JObject);
            if (metadata == null || keyGenerator == null)
            {
                return null;
            }

            var content = EncryptContent(ReadDecryptedContent(metadata.Type, json["content"]), keyGenerator);
            return Construct(metadata.Type, (string)json["uuid"], (string)json["vaultUuid"], (string)json["itemUuid"], (string)json["previousUuid"],
                keyGenerator, json["dateSynced"]?.Type == JTokenType.Integer ? DateTimeOffset.FromUnixTimeMilliseconds((long)json["dateSynced"]).UtcDateTime : (DateTime?)null,
                metadata, content);
        }

        /// <summary>
        /// A new item from what the extension saw on a page: {"metadata": ..., "content": ...}, as
        /// the fill command sends them. Missing dates are now, a missing name is the site's
        /// domain, and a login's strength is worked out from its password. The item has new ids
        /// and key and no vault yet unless the JSON names one.
        /// </summary>
        public VaultItem NewVaultItemFromBrowserJson(object item)
        {
            var json = ToJObject(item);
            if (!(json?["metadata"] is JObject metadataJson))
            {
                return null;
            }

            // The caller's JSON is left as it was.
            metadataJson = (JObject)metadataJson.DeepClone();
            var contentJson = json["content"] as JObject ?? new JObject();
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            metadataJson["type"] = metadataJson["type"] ?? VaultItemType.LoginItem.Value;
            metadataJson["dateCreated"] = metadataJson["dateCreated"] ?? now;
            metadataJson["dateUpdated"] = metadataJson["dateUpdated"] ?? now;
            if (string.IsNullOrEmpty((string)metadataJson["name"]))
            {
                metadataJson["name"] = HostResolver.GetTopLevelHost((string)metadataJson["website"] ?? (string)metadataJson["loginUrl"]).Capitalize();
            }

            if ((string)metadataJson["type"] == VaultItemType.LoginItem.Value)
            {
                metadataJson["passwordStrength"] = PasswordService.GetPasswordStrengthString((string)contentJson[LoginItemContent.PasswordField] ?? "");
            }

            var metadata = ReadMetadata(metadataJson);
            if (metadata == null)
            {
                return null;
            }

            var keyGenerator = Guid.NewGuid().ToString();
            var content = EncryptContent(ReadDecryptedContent(metadata.Type, contentJson), keyGenerator);
            if (content == null)
            {
                return null;
            }

            return Construct(metadata.Type, Guid.NewGuid().ToString(), (string)json["vaultUuid"], Guid.NewGuid().ToString(), null,
                keyGenerator, null, metadata, content);
        }

        public Result<EncryptedData> EncryptVaultItemMetadata(VaultItem item)
        {
            if (item?.Metadata == null)
            {
                return Result<EncryptedData>.Failure(ErrorType.Argument);
            }

            return EncryptionService.Encrypt(JsonConvert.SerializeObject(item.Metadata), item.KeyGenerator);
        }

        public VaultItem TrashVaultItem(VaultItem item)
        {
            return NewVersion(item, CopyMetadata(item.Metadata, true), item.Content);
        }

        public VaultItem RestoreVaultItem(VaultItem item)
        {
            return NewVersion(item, CopyMetadata(item.Metadata, false), item.Content);
        }

        public VaultItem UpdateVaultItemDateSynced(VaultItem item, DateTime dateSynced)
        {
            return CloneVaultItem(item, dateSynced: dateSynced);
        }

        public VaultItem UpdateVaultItemMetadata(VaultItem item, VaultItemMetadata metadata)
        {
            return NewVersion(item, metadata, item.Content);
        }

        public VaultItem UpdateVaultItemContent(VaultItem item, DecryptedVaultItemContent decryptedContent)
        {
            return UpdateVaultItemMetadataAndContent(item, item.Metadata, decryptedContent);
        }

        public VaultItem UpdateVaultItemMetadataAndContent(VaultItem item, VaultItemMetadata metadata, DecryptedVaultItemContent decryptedContent)
        {
            var content = EncryptContent(decryptedContent, item.KeyGenerator);
            return content == null ? null : NewVersion(item, metadata, content);
        }

        /// <summary>
        /// A null argument keeps the item's value; an empty string sets the field to empty.
        /// </summary>
        public VaultItem CloneVaultItem(VaultItem item, string uuid = null, string vaultUuid = null, string itemUuid = null, string previousUuid = null, string keyGenerator = null, DateTime? dateSynced = null)
        {
            return Construct(item.Metadata.Type, uuid ?? item.Uuid, vaultUuid ?? item.VaultUuid, itemUuid ?? item.ItemUuid,
                previousUuid ?? item.PreviousUuid, keyGenerator ?? item.KeyGenerator, dateSynced ?? item.DateSynced, item.Metadata, item.Content);
        }

        public ApiVaultItem CloneVaultItem(ApiVaultItem item, string uuid = null, string vaultUuid = null, string itemUuid = null, string previousUuid = null, string keyGenerator = null, DateTime? dateSynced = null)
        {
            return new ApiVaultItem(uuid ?? item.Uuid, vaultUuid ?? item.VaultUuid, itemUuid ?? item.ItemUuid, previousUuid ?? item.PreviousUuid,
                keyGenerator ?? item.KeyGenerator, dateSynced ?? item.DateSynced, item.Metadata, item.Content);
        }

        public VaultItemContent EncryptContent(DecryptedVaultItemContent content, string keyGenerator)
        {
            if (content == null)
            {
                return null;
            }

            var encrypted = EncryptionService.Encrypt(JsonConvert.SerializeObject(content), keyGenerator);
            if (!encrypted.IsSuccess)
            {
                Logger.Log("VaultItemService: error encrypting content", LogLevel.Error);
                return null;
            }

            switch (content)
            {
                case DecryptedLoginItemContent _:
                    return new LoginItemContent(encrypted.Value);
                case DecryptedCreditCardContent _:
                    return new CreditCardContent(encrypted.Value);
                case DecryptedNoteItemContent _:
                    return new NoteItemContent(encrypted.Value);
                default:
                    return null;
            }
        }

        public Dictionary<string, string> DecryptContent(VaultItem item)
        {
            var json = DecryptContentJson(item);
            return json == null
                ? null
                : JObject.Parse(json).Properties().ToDictionary(p => p.Name, p => p.Value.Type == JTokenType.Null ? null : p.Value.ToString());
        }

        public DecryptedVaultItemContent DecryptVaultItem(VaultItem item)
        {
            switch (item)
            {
                case LoginItem login:
                    return DecryptLoginItem(login);
                case CreditCardItem card:
                    return DecryptCreditCard(card);
                case NoteItem note:
                    return DecryptNoteItem(note);
                default:
                    return null;
            }
        }

        public DecryptedLoginItemContent DecryptLoginItem(LoginItem item)
        {
            return DecryptContent<DecryptedLoginItemContent>(item);
        }

        public DecryptedCreditCardContent DecryptCreditCard(CreditCardItem item)
        {
            return DecryptContent<DecryptedCreditCardContent>(item);
        }

        public DecryptedNoteItemContent DecryptNoteItem(NoteItem item)
        {
            return DecryptContent<DecryptedNoteItemContent>(item);
        }

        public DisposableString GetPasswordFromLoginItem(LoginItem item)
        {
            var password = DecryptLoginItem(item)?.Password;
            if (password == null)
            {
                return null;
            }

            var result = new DisposableString(password.Length);
            result.CopyFromArray(password.ToCharArray());
            return result;
        }

        public string GetOTPFromLoginItem(LoginItem item)
        {
            return DecryptLoginItem(item)?.OTP;
        }

        /// <summary>
        /// The last four digits of the number, e.g. "•••• 4242"; empty without digits.
        /// </summary>
        public string GetCreditCardHintText(string number)
        {
            var digits = new string((number ?? "").Where(char.IsDigit).ToArray());
            return digits.Length == 0 ? "" : "•••• " + digits.Substring(Math.Max(0, digits.Length - 4));
        }

        /// <summary>
        /// The note's first non-empty line, cut to 50 characters.
        /// </summary>
        public string GetNoteHintText(string note)
        {
            var line = (note ?? "").Split('\r', '\n').Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0) ?? "";
            return line.Length > NoteHintLength ? line.Substring(0, NoteHintLength) : line;
        }

        /// <summary>
        /// The item's metadata and decrypted content as one JSON message, encrypted under a new
        /// key of its own that is shared with the message's link.
        /// </summary>
        public Result<SecretMessage> CreateShareableVaultItem(VaultItem item)
        {
            var content = DecryptVaultItem(item);
            if (content == null)
            {
                return Result<SecretMessage>.Failure(ErrorType.Encryption);
            }

            return EncryptionService.EncryptSecretMessage(JsonConvert.SerializeObject(new { metadata = item.Metadata, content }));
        }

        private VaultItem Instantiate(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, EncryptedData metadata, EncryptedData? content)
        {
            var decrypted = EncryptionService.DecryptString(metadata, keyGenerator);
            if (!decrypted.IsSuccess)
            {
                Logger.Log($"VaultItemService: error decrypting metadata of {uuid}", LogLevel.Error);
                return null;
            }

            try
            {
                var itemMetadata = ReadMetadata(JObject.Parse(decrypted.Value));
                if (itemMetadata == null)
                {
                    Logger.Log($"VaultItemService: unknown item type in {uuid}", LogLevel.Warn);
                    return null;
                }

                return Construct(itemMetadata.Type, uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced, itemMetadata,
                    content.HasValue ? WrapContent(itemMetadata.Type, content.Value) : null);
            }
            catch (JsonException e)
            {
                Logger.Log(e);
                return null;
            }
        }

        private VaultItem NewVersion(VaultItem item, VaultItemMetadata metadata, VaultItemContent content)
        {
            if (metadata == null)
            {
                return null;
            }

            return Construct(item.Metadata.Type, Guid.NewGuid().ToString(), item.VaultUuid, item.ItemUuid, item.Uuid, item.KeyGenerator, null, metadata, content);
        }

        /// <summary>
        /// A copy through the metadata's own JSON, so fields this version doesn't know are kept;
        /// the copy is updated now.
        /// </summary>
        private static VaultItemMetadata CopyMetadata(VaultItemMetadata metadata, bool isTrashed)
        {
            var json = JObject.FromObject(metadata);
            json["trash"] = isTrashed;
            json["dateUpdated"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return (VaultItemMetadata)json.ToObject(metadata.GetType());
        }

        private static VaultItem Construct(VaultItemType type, string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DateTime? dateSynced, VaultItemMetadata metadata, VaultItemContent content)
        {
            if (type == VaultItemType.LoginItem)
            {
                return new LoginItem(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced, metadata as LoginItemMetadata, content as LoginItemContent);
            }

            if (type == VaultItemType.CreditCardItem)
            {
                return new CreditCardItem(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced, metadata as CreditCardMetadata, content as CreditCardContent);
            }

            if (type == VaultItemType.NoteItem)
            {
                return new NoteItem(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced, metadata as NoteItemMetadata, content as NoteItemContent);
            }

            return null;
        }

        private static VaultItemContent WrapContent(VaultItemType type, EncryptedData content)
        {
            if (type == VaultItemType.LoginItem)
            {
                return new LoginItemContent(content);
            }

            return type == VaultItemType.CreditCardItem ? (VaultItemContent)new CreditCardContent(content) : new NoteItemContent(content);
        }

        /// <summary>
        /// The metadata of the type its "type" field names, or null for an unknown type.
        /// </summary>
        private static VaultItemMetadata ReadMetadata(JObject json)
        {
            var type = (string)json?["type"];
            if (type == VaultItemType.LoginItem.Value)
            {
                return json.ToObject<LoginItemMetadata>();
            }

            if (type == VaultItemType.CreditCardItem.Value)
            {
                return json.ToObject<CreditCardMetadata>();
            }

            return type == VaultItemType.NoteItem.Value ? json.ToObject<NoteItemMetadata>() : null;
        }

        private static DecryptedVaultItemContent ReadDecryptedContent(VaultItemType type, JToken json)
        {
            if (!(json is JObject content))
            {
                return null;
            }

            if (type == VaultItemType.LoginItem)
            {
                return content.ToObject<DecryptedLoginItemContent>();
            }

            return type == VaultItemType.CreditCardItem
                ? (DecryptedVaultItemContent)content.ToObject<DecryptedCreditCardContent>()
                : content.ToObject<DecryptedNoteItemContent>();
        }

        private T DecryptContent<T>(VaultItem item) where T : DecryptedVaultItemContent
        {
            var json = DecryptContentJson(item);
            try
            {
                return json == null ? null : JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException e)
            {
                Logger.Log(e);
                return null;
            }
        }

        private string DecryptContentJson(VaultItem item)
        {
            if (item?.Content == null)
            {
                return null;
            }

            var decrypted = EncryptionService.DecryptString(item.Content.EncryptedContent, item.KeyGenerator);
            if (!decrypted.IsSuccess)
            {
                Logger.Log($"VaultItemService: error decrypting content of {item.Uuid}", LogLevel.Error);
                return null;
            }

            return decrypted.Value;
        }

        private static JObject ToJObject(object item)
        {
            return item as JObject ?? (item == null ? null : JObject.Parse(item as string ?? JsonConvert.SerializeObject(item)));
        }
    }
}
