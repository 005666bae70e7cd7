/*
 * Identifies a card type from its number, looks up a format pattern for a type and length, and
 * formats a number with either a default or an explicit format.
 */
using ObroRia.Common;
using ObroRia.Models.VaultItems.CreditCardItem;

namespace ObroRia.Services.Interfaces
{
    public interface ICreditCardService
    {
        CreditCardItemType IdentifyCreditCardType(string cardNumber);

        string GetCreditCardFormat(CreditCardItemType type, int length);

        string FormatCardNumber(string cardNumber);

        /// <summary>
        /// This overload takes an explicit format string, such as one returned by
        /// GetCreditCardFormat.
        /// </summary>
        string FormatCardNumber(string cardNumber, string format);
    }
}
