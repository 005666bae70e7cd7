/*
 * Encrypted payload of a credit card item. Its constants are the JSON keys that
 * DecryptedCreditCardContent uses for the card fields once they are decrypted.
 */
namespace ObroRia.Models.VaultItems.CreditCardItem
{
    public class CreditCardContent : VaultItemContent
    {
        public const string CardholderField = "cardholder";
        public const string NumberField = "number";
        public const string VerificationField = "verification";
        public const string ExpiryMonthField = "expiryMonth";
        public const string ExpiryYearField = "expiryYear";
        public const string PinField = "pin";
        public const string ZipCodeField = "zipCode";

        public CreditCardContent(EncryptedData content)
            : base(content)
        {
        }
    }
}
