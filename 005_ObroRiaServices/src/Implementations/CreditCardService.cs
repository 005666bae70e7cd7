/*
 * Works out a card's issuer from its leading digits and splits the number into digit groups for
 * display. IdentifyCreditCardType walks the Ranges table in order and returns the first issuer
 * whose prefix range matches. GetCreditCardFormat looks up a group pattern such as "4-6-5" in
 * Formats by issuer and number length. FormatCardNumber chains the two, then cuts the number into
 * those groups. Both tables are static and read-only, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Implementations
{
    /// <summary>
    /// Service used to assist with the identification and formatting of credit cards.
    /// </summary>
    class CreditCardService : ICreditCardService
    {
        /// <summary>
        /// Gets the credit card type
        /// </summary>
        /// <param name="cardNumber">Card number</param>
        /// <returns>Credit card type</returns>
        public CreditCardItemType IdentifyCreditCardType(string cardNumber)
        {
            // Order of Ranges matters because the first match wins. Longer prefixes sit before
            // shorter ones, so "6011..." returns Discover before the single-digit 6 entry can
            // claim it for MasterCardMaestro.
            foreach (var i in Ranges)
            {
                if (i.Item1.BeginsWith(cardNumber))
                {
                    return i.Item2;
                }
            }

            // Reached when no range matches, including for an empty string, since every prefix is
            // longer than zero characters.
            return CreditCardItemType.Other;
        }

        /// <summary>
        /// An inclusive numeric range of card prefixes, where Lower and Upper are the first and
        /// second tuple items.
        /// </summary>
        protected class Range : Tuple<int, int>
        {
            public int Lower
            {
                get
                {
                    return Item1;
                }
            }
            
            public int Upper
            {
                get
                {
                    return Item2;
                }
            }

            public Range(int lower, int upper) : base(lower, upper) { }
            /// <summary>
            /// A single prefix value, stored with the same lower and upper bound.
            /// </summary>
            public Range(int value) : base(value, value) { }

            public bool BeginsWith(string value)
            {
                // The digit count of Lower sets how many leading characters to compare, e.g.
                // Log10(2221) = 3.35, so 3 + 1 gives 4, and Log10(4) = 0.60 gives 1. Upper is not
                // used to pick the length.
                var length = (Int32)Math.Log10(Lower)+1;
                // A number shorter than the prefix cannot match.
                if (length > value.Length)
                {
                    return false;
                }

                    // A prefix that contains non-digits fails the parse and gives false. For
                    // example, "2250..." becomes 2250, which lies within 2221–2299.
                    return Int32.TryParse(value.Substring(0, length), out int parsedValue) && parsedValue >= Lower && parsedValue <= Upper;
            }
        }

        /// <summary>
        /// Pairs each prefix range with its issuer. Some ranges overlap, such as 23–26 and
        /// 2221–2299, and the earlier entry decides the result.
        /// </summary>
        static readonly List<Tuple<Range, CreditCardItemType>> Ranges = new List<Tuple<Range, CreditCardItemType>>()
        {
            new Tuple<Range, CreditCardItemType>(new Range(2221, 2299), CreditCardItemType.MasterCard),
            new Tuple<Range, CreditCardItemType>(new Range(2720), CreditCardItemType.MasterCard),
            new Tuple<Range, CreditCardItemType>(new Range(3095), CreditCardItemType.DinersClub),
            new Tuple<Range, CreditCardItemType>(new Range(3528, 3529), CreditCardItemType.JCB),
            new Tuple<Range, CreditCardItemType>(new Range(1800), CreditCardItemType.JCB),
            new Tuple<Range, CreditCardItemType>(new Range(2131), CreditCardItemType.JCB),
            new Tuple<Range, CreditCardItemType>(new Range(6011), CreditCardItemType.Discover),
            new Tuple<Range, CreditCardItemType>(new Range(353, 358), CreditCardItemType.JCB),
            new Tuple<Range, CreditCardItemType>(new Range(270, 271), CreditCardItemType.MasterCard),
            new Tuple<Range, CreditCardItemType>(new Range(300, 305), CreditCardItemType.DinersClub),
            new Tuple<Range, CreditCardItemType>(new Range(644, 649), CreditCardItemType.Discover),
            new Tuple<Range, CreditCardItemType>(new Range(23, 26), CreditCardItemType.MasterCard),
            new Tuple<Range, CreditCardItemType>(new Range(34), CreditCardItemType.AmericanExpress),
            new Tuple<Range, CreditCardItemType>(new Range(37), CreditCardItemType.AmericanExpress),
            new Tuple<Range, CreditCardItemType>(new Range(62), CreditCardItemType.UnionPay),
            new Tuple<Range, CreditCardItemType>(new Range(51, 55), CreditCardItemType.MasterCard),
            new Tuple<Range, CreditCardItemType>(new Range(50), CreditCardItemType.MasterCardMaestro),
            new Tuple<Range, CreditCardItemType>(new Range(56, 58), CreditCardItemType.MasterCardMaestro),
            new Tuple<Range, CreditCardItemType>(new Range(36), CreditCardItemType.DinersClub),
            new Tuple<Range, CreditCardItemType>(new Range(38, 39), CreditCardItemType.DinersClub),
            new Tuple<Range, CreditCardItemType>(new Range(65), CreditCardItemType.Discover),
            new Tuple<Range, CreditCardItemType>(new Range(4), CreditCardItemType.Visa),
            new Tuple<Range, CreditCardItemType>(new Range(6), CreditCardItemType.MasterCardMaestro),
        };

        /// <summary>
        /// Maps each issuer to digit-group patterns keyed by card-number length. The key -1 holds
        /// that issuer's pattern for lengths with no entry of their own.
        /// </summary>
        static readonly Dictionary<CreditCardItemType, Dictionary<int, string>> Formats = new Dictionary<CreditCardItemType, Dictionary<int, string>>()
        {
            { CreditCardItemType.AmericanExpress, new Dictionary<int, string>
            {
                { -1, "4-6-5"},
                { 15, "4-6-5"},
            } },
            { CreditCardItemType.DinersClub, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 14, "4-6-4"},
                { 16, "4-4-4-4"},
            } },
            { CreditCardItemType.Discover, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
            } },
            { CreditCardItemType.JCB, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
            } },
            { CreditCardItemType.MasterCard, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
            } },
            { CreditCardItemType.MasterCardMaestro, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 13, "4-4-5"},
                { 15, "4-6-5"},
                { 16, "4-4-4-4"},
                { 19, "4-4-4-4-3"},
            } },
            { CreditCardItemType.Other, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
            } },
            { CreditCardItemType.UnionPay, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
                { 19, "6-13"},
            } },
            { CreditCardItemType.Visa, new Dictionary<int, string>
            {
                { -1, "4-4-4-4"},
                { 16, "4-4-4-4"},
            } },
        };

        /// <summary>
        /// Gets the output format for a given card type and card number length
        /// </summary>
        /// Format values represent groups of digits in source card number. The '-' value is used to seperate these groups of digits in output.
        /// Example: cardNumber of 5165415110060707 will be formatted as 5165-4151-1006-0707 with format 4-4-4-4
        /// <param name="type">Credit card type</param>
        /// <param name="length">Length of the source credit card number</param>
        /// <returns>Formatting for card number</returns>
        public string GetCreditCardFormat(CreditCardItemType type, int length)
        {
            if (type == null)
            {
                return "4-4-4-4";
            }

            // The indexer throws KeyNotFoundException for a type that has no entry in Formats.
            var matchingFormat = Formats[type];
            // An exact length wins first, e.g. MasterCardMaestro with 13 digits gives "4-4-5".
            if (matchingFormat.TryGetValue(length, out string value))
            {
                return value;
            }
            // Any other length falls back to the issuer's -1 pattern, e.g. MasterCardMaestro with
            // 14 digits gives "4-4-4-4".
            if (matchingFormat.TryGetValue(-1, out string defaultValue))
            {
                return defaultValue;
            }

            return "4-4-4-4";
        }
        /// <summary>
        /// Format the given card number using its own format to identify its type
        /// </summary>
        /// <param name="cardNumber">Credit card number</param>
        /// <returns>Formatted credit card number</returns>
        public string FormatCardNumber(string cardNumber)
        {
            var type = IdentifyCreditCardType(cardNumber);
            // The length counts every character of the input, so spaces or other non-digits change
            // which pattern is picked.
            var format = GetCreditCardFormat(type, cardNumber.Length);

            return FormatCardNumber(cardNumber, format);
        }

        /// <summary>
        /// Formats a given card number to the passed in format
        /// </summary>
        /// <param name="cardNumber">Source credit card number</param>
        /// <param name="format">Target format of credit card number</param>
        /// <returns>Formatted string of credit card number</returns>
        public string FormatCardNumber(string cardNumber, string format)
        {
            if (string.IsNullOrEmpty(cardNumber))
            {
                return cardNumber;
            }

            // Each '-'-separated piece is the size of one output group.
            var framnets = format.Split(new char[] { '-' });

            var builder = new StringBuilder();
            // Position in cardNumber where the next group starts, advanced by each group's size.
            int sourceIterator = 0;
            foreach (var fragment in framnets)
            {
                // A piece that is not a number is skipped and does not move the position.
                if (!Int32.TryParse(fragment, out var length))
                    continue;

                // Once the position has passed the end of the number, the remaining groups are
                // dropped.
                if (cardNumber.Length < sourceIterator)
                    continue;

                // Groups are joined with two spaces, not '-'. The separator is written only
                // between groups and only while digits remain, e.g. "5165415110060707" with
                // "4-4-4-4" becomes "5165  4151  1006  0707".
                if (sourceIterator > 0 && cardNumber.Length > sourceIterator)
                {
                    builder.Append("  ");
                }

                // A number shorter than the pattern ends with a partial group, e.g. "123456" with
                // "4-4-4-4" gives "1234  56".
                if (cardNumber.Length < (length + sourceIterator))
                {
                    //This case is for misformed card numbers which we do not support.
                    builder.Append(cardNumber.Substring(sourceIterator));
                }
                else
                {
                    builder.Append(cardNumber.Substring(sourceIterator, length));
                }

                // The position advances by the full group size even after a partial group, which
                // moves it past the end so the following groups are skipped.
                sourceIterator += length;
            }

            return builder.ToString();
        }
    }
}
