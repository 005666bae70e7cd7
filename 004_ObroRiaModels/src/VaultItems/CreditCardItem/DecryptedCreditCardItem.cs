/*
 * Pairs credit card metadata with decrypted card content, mirroring CreditCardItem. An instance
 * can be built from JSON, or from an encrypted CreditCardItem plus the content decrypted from it.
 */
using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    public class DecryptedCreditCardItem : DecryptedVaultItem
    {
        [JsonIgnore]
        public CreditCardMetadata CreditCardMetadata { get; }

        public override VaultItemMetadata Metadata => CreditCardMetadata;

        [JsonIgnore]
        public DecryptedCreditCardContent CreditCardContent { get; }

        public override DecryptedVaultItemContent Content => CreditCardContent;

        [JsonConstructor]
        public DecryptedCreditCardItem(
            string uuid,
            string vaultUuid,
            string itemUuid,
            string previousUuid,
            string keyGenerator,
            DateTime? dateSynced,
            CreditCardMetadata metadata,
            DecryptedCreditCardContent content)
            : base(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, dateSynced)
        {
            CreditCardMetadata = metadata;
            CreditCardContent = content;
        }

        /// <summary>
        /// Copies the identifiers, key generator and sync date from the encrypted item. The
        /// metadata reference is reused rather than copied, so both items share one metadata
        /// instance.
        /// </summary>
        public DecryptedCreditCardItem(CreditCardItem item, DecryptedCreditCardContent content)
            : base(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced)
        {
            CreditCardMetadata = item.CreditCardMetadata;
            CreditCardContent = content;
        }
    }
}
