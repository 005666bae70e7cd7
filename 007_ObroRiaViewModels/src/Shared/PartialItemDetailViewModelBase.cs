/*
 * Gives navigable detail views the same name and icon display values computed from a vault item.
 * SetVaultItem stores the item and then fills Name, FaviconFilePath and the placeholder colour and
 * text. Backing fields and setters are protected, so derived classes can write either one. The
 * setters raise change notifications only on a real change. The icon logic matches
 * FaviconViewModelBase, except that the default card and note paths are written inline.
 */
using System;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;

namespace ObroRia.ViewModels.Shared
{
    public abstract class PartialItemDetailViewModelBase : NavigationViewModel
    {
        #region ** fields **
        /// <summary>
        /// Backing fields for the four display properties; writing them directly skips change
        /// notification.
        /// </summary>
        protected string _name;
        protected string _faviconFilePath;
        protected string _faviconPlaceholderColour;
        protected string _faviconPlaceholderText;
        #endregion

        #region ** services **
        /// <summary>
        /// Supplied at construction and used for favicon paths and placeholder values.
        /// </summary>
        protected IFaviconService FaviconService { get; }
        #endregion

        #region ** properties **
        public string Name
        {
            get
            {
                return _name;
            }
            protected set
            {
                if (value != _name)
                {
                    _name = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string FaviconFilePath
        {
            get
            {
                return _faviconFilePath;
            }
            protected set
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
            get
            {
                return _faviconPlaceholderColour;
            }
            protected set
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
            get
            {
                return _faviconPlaceholderText;
            }
            protected set
            {
                if (value != _faviconPlaceholderText)
                {
                    _faviconPlaceholderText = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The item last passed to SetVaultItem, available to derived classes.
        /// </summary>
        protected VaultItem Item { get; set; }
        #endregion

        public PartialItemDetailViewModelBase(INavigationService navigationService, IFaviconService faviconService) : base(navigationService)
        {
            FaviconService = faviconService;
        }

        /// <summary>
        /// Stores the item before computing display values; there is no null check, so a null item
        /// throws when its metadata is read.
        /// </summary>
        public void SetVaultItem(VaultItem item)
        {
            Item = item;
            SetPropertiesFromVaultItem(item);
        }

        /// <summary>
        /// Sets the name, then dispatches on the runtime type; other subtypes get a null icon path
        /// plus placeholder colour and text from the service.
        /// </summary>
        protected void SetPropertiesFromVaultItem(VaultItem item)
        {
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
                default:
                    FaviconFilePath = null;
                    FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(item.KeyGenerator);
                    FaviconPlaceholderText = FaviconService.GetPlaceholderText(item.Metadata.Name);
                    break;
            }
        }

        /// <summary>
        /// Only the login overload sets placeholder colour and text along with the favicon path.
        /// </summary>
        protected void SetFavicon(LoginItem item)
        {
            FaviconFilePath = FaviconService.GetFaviconFilePath(item.LoginMetadata.Website);
            FaviconPlaceholderColour = FaviconService.GetPlaceholderColourHex(item.KeyGenerator);
            FaviconPlaceholderText = FaviconService.GetPlaceholderText(item.LoginMetadata.Name);
        }

        protected void SetFavicon(CreditCardItem item)
        {
            // Null-conditional chain, so any missing piece gives null. Example: "Master Card"
            // becomes "mastercard", so the path is Assets/Images/CreditCards/mastercard.png; null
            // or empty uses other.png.
            var cardType = item.CreditCardMetadata?.CardType?.Value?.Replace(" ", "")?.ToLower();
            FaviconFilePath = string.IsNullOrEmpty(cardType) ? "Assets/Images/CreditCards/other.png" : $"Assets/Images/CreditCards/{cardType}.png";
        }

        protected void SetFavicon(NoteItem item)
        {
            // Notes use one fixed icon.
            FaviconFilePath = "Assets/Images/SecureNote.png";
        }
    }
}
