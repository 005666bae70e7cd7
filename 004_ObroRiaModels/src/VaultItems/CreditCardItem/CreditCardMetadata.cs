/*
 * Holds a credit card's card type and hint on top of the shared name, dates, notes and trash flag,
 * read and written with Newtonsoft.Json. The card type is kept as a looked-up CreditCardItemType
 * and written back out as its Value string. A copy constructor builds a changed version without
 * touching the original.
 */
using System;
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    public class CreditCardMetadata : VaultItemMetadata
    {
        /// <summary>
        /// Left out of the JSON when CardType is null.
        /// </summary>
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
            // The string is turned into a CreditCardItemType here. The copy constructor therefore
            // rebuilds the type from CardTypeName.
            CardType = CreditCardItemType.LookupType(cardType);
            Hint = hint;
        }

        /// <summary>
        /// A copy of old with the given fields replaced; the fields left null keep old's values.
        /// The new version is updated now unless dateUpdated is given.
        /// </summary>
        public CreditCardMetadata(CreditCardMetadata old, string cardType = null, string hint = null, string name = null,
            DateTime? dateUpdated = null, DateTime? dateFilled = null)
            : this(cardType ?? old.CardTypeName, hint ?? old.Hint, name ?? old.Name, old.DateCreated,
                dateUpdated ?? DateTime.UtcNow, dateFilled ?? old.DateFilled, old.Notes, old.IsTrashed)
        {
            // Copies old's extra JSON fields, overwriting any with the same key, so a copy keeps
            // data this class has no property for. Because null means "keep", this constructor
            // cannot clear the hint or card type.
            foreach (var field in old.UnrecognizedFields)
            {
                UnrecognizedFields[field.Key] = field.Value;
            }
        }
    }
}
