/*
 * Presets the state of a word-based password generator, four words joined by a dash, together with
 * the list of separator choices.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ObroRia.Models.Passwords;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerWordPasswordGeneratorVM
    {
        public bool IsCharacterPassword { get; set; }
        public int Words { get; set; }
        public string Separator { get; set; }
        public string Password { get; set; }
        public int PasswordStrength { get; set; }

        public ObservableCollection<PasswordSeparator> Separators { get; set; }

        public DesignerWordPasswordGeneratorVM()
        {
            // IsCharacterPassword false means word mode. Words, Separator and Password agree with
            // each other: the password is four words joined by dashes.
            IsCharacterPassword = false;
            Words = 4;
            Separator = "-";
            Password = "pizza-donkey-hat-car";
            PasswordStrength = 82;
            // Five separator choices are offered. The first is Dash, which matches the Separator
            // value above.
            Separators = new ObservableCollection<PasswordSeparator>
            {
                new PasswordSeparator(passwordSeparatorType: PasswordSeparatorType.Dash),
                new PasswordSeparator(passwordSeparatorType: PasswordSeparatorType.Period),
                new PasswordSeparator(passwordSeparatorType: PasswordSeparatorType.Space),
                new PasswordSeparator(passwordSeparatorType: PasswordSeparatorType.Underscore),
                new PasswordSeparator(passwordSeparatorType: PasswordSeparatorType.None)
            };
        }
    }
}
