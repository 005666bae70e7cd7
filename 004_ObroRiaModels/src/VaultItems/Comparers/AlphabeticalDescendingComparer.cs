/*
 * Orders vault items by name in reverse. It repeats the ascending comparer's grouping and
 * tie-breaks, then negates the result, so letters come before symbols, symbols before digits, and
 * Z before A. The checks for a missing or empty name return before the negation, so those items
 * still go last.
 */
using System.Collections.Generic;

namespace ObroRia.Models.VaultItems.Comparers
{
    public class AlphabeticalDescendingComparer : IComparer<VaultItem>
    {
        public int Compare(VaultItem x, VaultItem y)
        {
            if (string.IsNullOrEmpty(x?.Metadata.Name))
            {
                return string.IsNullOrEmpty(y?.Metadata.Name) ? 0 : 1;
            }

            if (string.IsNullOrEmpty(y?.Metadata.Name))
            {
                return -1;
            }

            // All strings are upper cased for comparison.
            string xName = x.Metadata.Name.ToUpper();
            string yName = y.Metadata.Name.ToUpper();

            int sortValue = 0;

            if (char.IsNumber(xName, 0))
            {
                if (IsSymbol(yName) || char.IsLetter(yName, 0))
                {
                    sortValue = -1;
                }
            }
            else if (IsSymbol(xName))
            {
                if (char.IsNumber(yName, 0))
                {
                    sortValue = 1;
                }
                else if (char.IsLetter(yName, 0))
                {
                    sortValue = -1;
                }
            }
            else if (char.IsLetter(xName, 0))
            {
                if (char.IsNumber(yName, 0) || IsSymbol(yName))
                {
                    sortValue = 1;
                }
            }

            if (sortValue == 0)
            {
                sortValue = string.Compare(xName, yName);
            }

            if (sortValue == 0)
            {
                sortValue = string.CompareOrdinal(x.KeyGenerator, y.KeyGenerator);
            }

            // Negation flips the group, culture and KeyGenerator results alike. For example,
            // "APPLE" against "BANANA" is negative before the flip and positive after it, so
            // BANANA is placed first.
            return sortValue * -1;
        }

        private bool IsSymbol(string name)
        {
            return char.IsSymbol(name, 0) || char.IsPunctuation(name, 0);
        }
    }
}
