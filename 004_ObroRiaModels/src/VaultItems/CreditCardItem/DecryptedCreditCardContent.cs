/*
 * Holds a card's secret fields after decryption, read and written as JSON under the key names
 * defined in CreditCardContent. Notes are handled by the base class. Every value is set once in
 * the constructor and is read-only afterwards.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    public class DecryptedCreditCardContent : DecryptedVaultItemContent
    {
        [JsonProperty(CreditCardContent.CardholderField)]
        public string Cardholder { get; }

        [JsonProperty(CreditCardContent.NumberField)]
        public string CardNumber { get; }

        [JsonProperty(CreditCardContent.VerificationField)]
        public string VerificationCode { get; }

        /// <summary>
        /// Stored as a plain int. A missing or null expiry month in the input becomes 0, and the
        /// same rule applies to ExpiryYear.
        /// </summary>
        [JsonProperty(CreditCardContent.ExpiryMonthField)]
        public int ExpiryMonth { get; }

        [JsonProperty(CreditCardContent.ExpiryYearField)]
        public int ExpiryYear { get; }

        [JsonProperty(CreditCardContent.PinField)]
        public string Pin { get; }

        [JsonProperty(CreditCardContent.ZipCodeField)]
        public string ZipCode { get; }

        [JsonConstructor]
        public DecryptedCreditCardContent(
            string cardholder,
            string cardNumber,
            string verificationCode,
            int? expiryMonth,
            int? expiryYear,
            string pin,
            string zipCode,
            string notes)
            : base(notes)
        {
            Cardholder = cardholder;
            CardNumber = cardNumber;
            VerificationCode = verificationCode;
            // The nullable parameters let JSON without expiry values still bind. Missing expiry
            // values are stored as 0, the same default used for ExpiryYear below.
            ExpiryMonth = expiryMonth ?? 0;
            ExpiryYear = expiryYear ?? 0;
            Pin = pin;
            ZipCode = zipCode;
        }
    }
}
