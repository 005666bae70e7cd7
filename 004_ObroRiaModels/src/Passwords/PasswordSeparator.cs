/*
 * Builds a separator's character and display name from an enum value by indexing two parallel
 * lookup tables.
 */
namespace ObroRia.Models.Passwords
{
    public class PasswordSeparator
    {
        /// <summary>
        /// Separators and SeparatorNames must stay in the same order, since one index reads both;
        /// reordering only one pairs values with the wrong names.
        /// </summary>
        public static string[] Separators =
        {
            "-",
            ",",
            " ",
            "_",
            "."
        };

        public static string[] SeparatorNames =
        {
            "Hyphen",
            "Comma",
            "Space",
            "Underscore",
            "Period"
        };

        public string Value { get; private set; }
        public string Name { get; private set; }

        public PasswordSeparator(PasswordSeparatorType type)
        {
            // The enum value cast to int is the index, so 2 gives " " and "Space"; an int outside
            // 0 to 4 throws IndexOutOfRangeException.
            Value = Separators[(int) type];
            Name = SeparatorNames[(int) type];
        }
    }
}
