/*
 * A decrypted login item whose typed LoginMetadata and LoginContent back the base Metadata and
 * Content overrides. The typed properties are marked JsonIgnore, so they are not written under
 * their own names. One constructor serves JSON reads. The other builds from an encrypted
 * LoginItem, copying its identity fields and metadata and pairing them with content decrypted
 * elsewhere.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.LoginItem
{
    public class DecryptedLoginItem : DecryptedVaultItem
    {
        [JsonIgnore] public LoginItemMetadata LoginMetadata { get; }
        public override VaultItemMetadata Metadata { get { return LoginMetadata;} }
        [JsonIgnore] public DecryptedLoginItemContent LoginContent { get; }
        public override DecryptedVaultItemContent Content { get { return LoginContent; } }

        [JsonConstructor]
        public DecryptedLoginItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            System.DateTime? dateSynced,
            LoginItemMetadata metadata,
            DecryptedLoginItemContent content) : base(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced)
        {
            LoginMetadata = metadata;
            LoginContent = content;
        }

        /// <summary>
        /// The metadata is taken from the encrypted item as is, and only the content is new.
        /// Requires item to be non-null.
        /// </summary>
        public DecryptedLoginItem(LoginItem item, DecryptedLoginItemContent content)
            : base(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced)
        {
            LoginMetadata = item.LoginMetadata;
            LoginContent = content;
        }
    }
}
