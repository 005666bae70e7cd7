using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    /// <summary>
    /// Card metadata. Only the card type name is serialized, not the looked-up type object.
    /// </summary>
    public class CreditCardMetadata : VaultItemMetadata
    {
        [JsonProperty("cardType", NullValueHandling = NullValueHandling.Ignore)]
        public string CardTypeName => CardType?.Value;

        [JsonIgnore]
        public CreditCardItemType CardType { get; }

        [JsonProperty("hint")]
        public string Hint { get; }

        [JsonConstructor]
        public CreditCardMetadata(string cardType, string hint, string name, DateTime dateCreated, DateTime dateUpdated, DateTime? dateFilled, string notes = null, bool isTrashed = false)
            : base(name, VaultItemType.CreditCardItem, dateCreated, dateUpdated, dateFilled, notes, isTrashed)
        {
            // The stored type comes from the lookup, so CardTypeName reflects whatever LookupType
            // returns for this string.
            CardType = CreditCardItemType.LookupType(cardType);
            Hint = hint;
        }
    }
}
