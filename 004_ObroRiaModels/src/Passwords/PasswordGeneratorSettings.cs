/*
 * Immutable JSON model of password generator options, covering both a character mode and a word
 * mode with its separator. All values are stored as given, with no range or consistency checks, so
 * callers must validate lengths and counts themselves.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.Passwords
{
    public class PasswordGeneratorSettings
    {
        [JsonProperty("is_character_password")]
        public bool IsCharacterPassword { get; }

        [JsonProperty("length")]
        public int Length { get; }

        [JsonProperty("digits")]
        public int Digits { get; }

        [JsonProperty("capitals")]
        public int Capitals { get; }

        [JsonProperty("symbols")]
        public int Symbols { get; }

        [JsonProperty("words")]
        public int Words { get; }

        [JsonProperty("separator")]
        public string Separator { get; }

        /// <summary>
        /// Calling it with no arguments yields character mode with length 18, 2 digits, 2 capitals,
        /// 0 symbols, 4 words and a hyphen separator.
        /// </summary>
        [JsonConstructor]
        public PasswordGeneratorSettings(bool isCharacterPassword = true, 
            int length = 18,
            int digits = 2,
            int capitals = 2, 
            int symbols = 0, 
            int words = 4, 
            string separator = "-"
            )
        {
            IsCharacterPassword = isCharacterPassword;
            Length = length;
            Digits = digits;
            Capitals = capitals;
            Symbols = symbols;
            Words = words;
            Separator = separator;
        }
    }
}
