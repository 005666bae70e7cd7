using System;

namespace ObroRia.Common.Extensions
{
    public static class CommonExtensions
    {
        /// <summary>True when the time lies within [start, end].</summary>
        public static bool Between(this DateTime value, DateTime start, DateTime end) => value >= start && value <= end;

        /// <summary>The text with its first letter in upper case.</summary>
        public static string Capitalize(this string value) =>
            string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);
    }
}
