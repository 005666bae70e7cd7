using System.Collections.Generic;
using System.Linq;

namespace ObroRia.Models.VaultItems.CreditCardItem
{
    /// <summary>A card network; stored in the card's metadata by its Value.</summary>
    public class CreditCardItemType
    {
        public static readonly CreditCardItemType AmericanExpress = new CreditCardItemType("amex", "American Express");
        public static readonly CreditCardItemType DinersClub = new CreditCardItemType("diners", "Diners Club");
        public static readonly CreditCardItemType Discover = new CreditCardItemType("discover", "Discover");
        public static readonly CreditCardItemType JCB = new CreditCardItemType("jcb", "JCB");
        public static readonly CreditCardItemType MasterCard = new CreditCardItemType("mastercard", "MasterCard");
        public static readonly CreditCardItemType MasterCardMaestro = new CreditCardItemType("maestro", "Maestro");
        public static readonly CreditCardItemType UnionPay = new CreditCardItemType("unionpay", "UnionPay");
        public static readonly CreditCardItemType Visa = new CreditCardItemType("visa", "Visa");
        public static readonly CreditCardItemType Other = new CreditCardItemType("other", "Other");

        public static IReadOnlyList<CreditCardItemType> All { get; } = new[] { AmericanExpress, DinersClub, Discover, JCB, MasterCard, MasterCardMaestro, UnionPay, Visa, Other };

        private CreditCardItemType(string value, string name)
        {
            Value = value;
            Name = name;
        }

        public string Value { get; }

        public string Name { get; }

        /// <summary>The type with that value; null for null, Other for a value it doesn't know.</summary>
        public static CreditCardItemType LookupType(string value) =>
            value == null ? null : All.FirstOrDefault(t => t.Value == value) ?? Other;

        public override string ToString() => Name;
    }
}
