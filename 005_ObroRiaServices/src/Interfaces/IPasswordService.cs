/*
 * Generates passwords from a length and counts of digits, capitals and symbols, or passphrases
 * from a word count and separator. It scores password strength as an int and lets the user's
 * generator settings be read and written.
 */
using ObroRia.Common;
using ObroRia.Models.Passwords;

namespace ObroRia.Services.Interfaces
{
    public interface IPasswordService
    {
        PasswordGeneratorSettings UserConfiguration { get; set; }

        GeneratedPassword GeneratePassword(int length, int digits, int capitals, int symbols);

        GeneratedPassword GeneratePassphrase(int numWords, string separator);

        /// <summary>
        /// The two strength methods differ only in taking a DisposableString or a plain string.
        /// </summary>
        int GetPasswordStrength(DisposableString password);

        int GetPasswordStrengthString(string password);
    }
}
