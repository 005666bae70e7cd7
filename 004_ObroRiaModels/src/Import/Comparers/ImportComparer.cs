using System;
using System.Collections.Generic;
using ObroRia.Models.Client;

namespace ObroRia.Models.Import.Comparers
{
    /// <summary>
    /// Orders import rows by one column, ascending or descending; None keeps every pair equal.
    /// </summary>
    public class ImportComparer : IComparer<ImportItem>
    {
        public enum SortProperty
        {
            None,
            PrimaryOnly,
            Name,
            Username,
            Created,
            Source,
            Type,
            // The column names of the other import page.
            Alphabetically = Name,
            EmailOrUsername = Username,
            Date = Created
        }

        private readonly SortProperty _property;
        private readonly ListSortDirection _direction;

        public ImportComparer(SortProperty property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }

        public int Compare(ImportItem x, ImportItem y)
        {
            var order = CompareAscending(x, y);
            return _direction == ListSortDirection.Descending ? -order : order;
        }

        private int CompareAscending(ImportItem x, ImportItem y)
        {
            if (x == null || y == null)
            {
                return x == null ? (y == null ? 0 : -1) : 1;
            }

            switch (_property)
            {
                case SortProperty.PrimaryOnly:
                    return CompareText(x.PrimaryField, y.PrimaryField);
                case SortProperty.Name:
                    return Then(CompareText(x.PrimaryField, y.PrimaryField), CompareText(x.SecondaryField, y.SecondaryField));
                case SortProperty.Username:
                    return Then(CompareText(x.SecondaryField, y.SecondaryField), CompareText(x.PrimaryField, y.PrimaryField));
                case SortProperty.Created:
                    return Then(Nullable.Compare(x.DateCreated, y.DateCreated), CompareText(x.PrimaryField, y.PrimaryField));
                case SortProperty.Source:
                    return Then(CompareText(x.Source, y.Source), CompareText(x.PrimaryField, y.PrimaryField));
                case SortProperty.Type:
                    return Then(CompareText(x.Type, y.Type), CompareText(x.PrimaryField, y.PrimaryField));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Ties on the chosen column are broken by a second one, e.g. the name for equal sources.
        /// </summary>
        private static int Then(int order, int tieBreak) => order != 0 ? order : tieBreak;

        private static int CompareText(string x, string y) => string.Compare(x ?? "", y ?? "", StringComparison.OrdinalIgnoreCase);
    }
}
