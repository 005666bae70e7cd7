/*
 * JSON model of a password strength estimate: calculation time, guess count, its base-10
 * logarithm, a score and a strength indicator. Values are kept exactly as received.
 */
using Newtonsoft.Json;

namespace ObroRia.Models.Passwords
{
    public class PasswordStrength
    {
        [JsonProperty("calc_time")]
        public ulong CalculationTime { get; private set; }

        [JsonProperty("guesses")]
        public ulong Guesses { get; private set; }

        /// <summary>
        /// Stored separately from Guesses as an int, so nothing here keeps the two consistent.
        /// </summary>
        [JsonProperty("guesses_log10")]
        public int GuessesLog10 { get; private set; }

        [JsonProperty("score")]
        public int Score { get; private set; }

        [JsonProperty("strength_indicator")]
        public int StrengthIndicator { get; private set; }

        /// <summary>
        /// With private setters, this constructor is the only way to set the values from outside
        /// the class.
        /// </summary>
        [JsonConstructor]
        public PasswordStrength(ulong calculationTime, ulong guesses, int guessesLog10, int score, int strengthIndicator)
        {
            CalculationTime = calculationTime;

            Guesses = guesses;
            GuessesLog10 = guessesLog10;
            Score = score;
            StrengthIndicator = strengthIndicator;
        }
    }
}
