using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ObroRia.Models.VaultItems;

namespace ObroRia.Models.Import
{
    /// <summary>
    /// One item found by an import, before it is added to the vault: the item, where it came from
    /// and whether the user has it selected.
    /// </summary>
    public abstract class ImportItem : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public VaultItem VaultItem { get; }

        /// <summary>
        /// The browser or file the item came from, e.g. "Chrome".
        /// </summary>
        public string Source { get; }

        /// <summary>
        /// The item's kind as the import list shows it.
        /// </summary>
        public abstract string Type { get; }

        /// <summary>
        /// The item's name.
        /// </summary>
        public string PrimaryField => VaultItem?.Metadata?.Name;

        /// <summary>
        /// The item's second column: the username, the card hint or the note text.
        /// </summary>
        public abstract string SecondaryField { get; }

        public DateTime? DateCreated => VaultItem?.Metadata?.DateCreated;

        /// <summary>
        /// True when the item was only partly read and may miss fields.
        /// </summary>
        public bool ImportError { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    RaisePropertyChanged();
                }
            }
        }

        protected ImportItem(VaultItem vaultItem, string source, bool importError)
        {
            VaultItem = vaultItem;
            Source = source;
            ImportError = importError;
        }

        private void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ImportLoginItem : ImportItem
    {
        public VaultItems.LoginItem.LoginItem LoginItem { get; }

        public override string Type => "Login";

        public override string SecondaryField => LoginItem.LoginMetadata.Username;

        public ImportLoginItem(VaultItems.LoginItem.LoginItem loginItem, string source, bool importError = false)
            : base(loginItem, source, importError)
        {
            LoginItem = loginItem;
        }
    }

    public class ImportCreditCardItem : ImportItem
    {
        public VaultItems.CreditCardItem.CreditCardItem CreditCardItem { get; }

        public override string Type => "Credit Card";

        public override string SecondaryField => CreditCardItem.CreditCardMetadata.Hint;

        public ImportCreditCardItem(VaultItems.CreditCardItem.CreditCardItem creditCardItem, string source, bool importError = false)
            : base(creditCardItem, source, importError)
        {
            CreditCardItem = creditCardItem;
        }
    }

    /// <summary>
    /// A note's text is encrypted in the item, so the import keeps the plain text to show.
    /// </summary>
    public class ImportNoteItem : ImportItem
    {
        private readonly string _notes;

        public VaultItems.NoteItem.NoteItem NoteItem { get; }

        public override string Type => "Note";

        public override string SecondaryField => _notes;

        public ImportNoteItem(VaultItems.NoteItem.NoteItem noteItem, string notes, string source, bool importError = false)
            : base(noteItem, source, importError)
        {
            NoteItem = noteItem;
            _notes = notes;
        }
    }
}
