/*
 * Turns a vault item, or only an item type when there is no item yet, into bindable display
 * values: a name, an icon file path, and a placeholder colour and text. Setting Item or
 * PlaceholderType runs the matching Set... method only when the value actually changes. Each of
 * those methods writes the output properties through private setters, which raise change
 * notifications only on a real change. For items, a type switch picks one of three SetFavicon
 * overloads, and other item types get placeholder colour and text from the favicon service instead
 * of an icon file. Item and PlaceholderType write the same outputs, so whichever was set last
 * decides what is shown.
 */
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Shared
{
    public abstract class FaviconViewModelBase : ObroRiaViewModel
    {
        /// <summary>
        /// Default icon paths, kept protected so derived view models can use them; the
        /// placeholder-type method and the card and note overloads below fall back to them.
        /// </summary>
        protected static readonly string LoginDefaultIconPath = "Assets/Images/NewLogin.png";
        protected static readonly string CreditCardDefaultIconPath = "Assets/Images/CreditCards/other.png";
        protected static readonly string NoteDefaultIconPath = "Assets/Images/SecureNote.png";

        private VaultItem _item;

        private VaultItemType _placeholderType;

        private string _name;

        private string _faviconFilePath;

        private string _faviconPlaceholderColour;

        private string _faviconPlaceholderText;
        /// <summary>
        /// Supplied once by the constructor and used for website favicon paths and for placeholder
        /// colour and text.
        /// </summary>
        private IFaviconService FaviconService { get; }

        public VaultItem Item
        {
            get { return _item; }
            set
            {
                // Assigning the same reference again does nothing, so display values are not
                // recomputed; a null item clears them through SetPropertiesFromVaultItem.
                if (value != _item)
                {
                    _item = value;
                    SetPropertiesFromVaultItem(_item);
                }
            }
        }

        public VaultItemType PlaceholderType
        {
            get { return _placeholderType; }
            set
            {
                // Only a changed type rebuilds the display values, and each rebuild starts from
                // cleared values.
                if (value != _placeholderType)
                {
                    _placeholderType = value;
                    SetPropertiesFromPlaceholderType(_placeholderType);
                }
            }
        }

        public string Name
        {
            get { return _name; }
            private set
            {
                // Change notification is raised only on a real change; the other three display
                // properties follow the same pattern.
                if (value != _name)
                {
                    _name = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string FaviconFilePath
        {
            get { return _faviconFilePath; }
            private set
            {
                if (value != _faviconFilePath)
                {
                    _faviconFilePath = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string FaviconPlaceholderColour
        {
            get { return _faviconPlaceholderColour; }
            private set
            {
                if (value != _faviconPlaceholderColour)
                {
                    _faviconPlaceholderColour = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string FaviconPlaceholderText
        {
            get { return _faviconPlaceholderText; }
            private set
            {
                if (value != _faviconPlaceholderText)
                {
                    _faviconPlaceholderText = value;
                    RaisePropertyChanged();
                }
            }
        }

        protected FaviconViewModelBase(IFaviconService faviconService) : base()
        {
            FaviconService = faviconService;
        }

        /// <summary>
        /// Resets the name and placeholder text to empty strings and the icon path to null. Derived
        /// classes may override it to clear more.
        /// </summary>
        protected virtual void ClearValues()
        {
            Name = "";
            FaviconPlaceholderText = "";
            FaviconFilePath = null;
        }

        /// <summary>
        /// A null item clears the display values and stops; otherwise the name comes from the
        /// item's metadata and the runtime type chooses how the icon is filled.
        /// </summary>
        protected virtual void SetPropertiesFromVaultItem(VaultItem item)
        {
            if (item == null)
            {
                ClearValues();
                return;
            }

            // item.Metadata is read without a check, so any non-null item must carry metadata.
            Name = item.Metadata.Name;
            switch (item)
            {
                case LoginItem login:
                    SetFavicon(login);
                    break;
                case CreditCardItem card:
                    SetFavicon(card);
                    break;
                case NoteItem note:
                    SetFavicon(note);
                    break;
                // Any other VaultItem subtype gets no icon file, only a placeholder colour derived
                // from its KeyGenerator and placeholder text from its name.
                default:
                    FaviconFilePath = null;
                    FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(item.KeyGenerator);
                    FaviconPlaceholderText = FaviconService.GetPlaceholderText(item.Metadata.Name);
                    break;
            }
        }

        protected virtual void SetPropertiesFromPlaceholderType(VaultItemType type)
        {
            // Clearing first means switching placeholder types never leaves a stale name or path
            // behind; a null type, or a type other than the three below, ends with a null icon
            // path.
            ClearValues();

            if (type == null)
            {
                return;
            }

            if (type == VaultItemType.LoginItem)
            {
                FaviconFilePath = LoginDefaultIconPath;
            }
            else if (type == VaultItemType.CreditCardItem)
            {
                FaviconFilePath = CreditCardDefaultIconPath;
            }
            else if (type == VaultItemType.NoteItem)
            {
                FaviconFilePath = NoteDefaultIconPath;
            }
        }

        /// <summary>
        /// Logins are the only known type that sets all three icon values: the favicon path from
        /// the website, and placeholder colour and text from KeyGenerator and the login's name.
        /// </summary>
        private void SetFavicon(LoginItem item)
        {
            FaviconFilePath = FaviconService.GetFaviconFilePath(item.LoginMetadata.Website);
            FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(item.KeyGenerator);
            FaviconPlaceholderText = FaviconService.GetPlaceholderText(item.LoginMetadata.Name);
        }

        private void SetFavicon(CreditCardItem item)
        {
            // Each step is null-conditional, so missing metadata, card type or value gives null.
            // Example: a value of "American Express" becomes "americanexpress", giving
            // Assets/Images/CreditCards/americanexpress.png.
            var cardType = item.CreditCardMetadata?.CardType?.Value?.Replace(" ", "")?.ToLower();
            // Null or empty after normalising falls back to the generic card icon; card items do
            // not touch placeholder colour or text.
            FaviconFilePath = string.IsNullOrEmpty(cardType) ? CreditCardDefaultIconPath : $"Assets/Images/CreditCards/{cardType}.png";
        }

        private void SetFavicon(NoteItem item)
        {
            // Notes always show the same fixed icon.
            FaviconFilePath = NoteDefaultIconPath;
        }
    }
}
