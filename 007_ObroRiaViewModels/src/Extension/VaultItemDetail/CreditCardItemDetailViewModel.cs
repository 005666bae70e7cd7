/*
 * Turns a vault item into bindable credit card fields for a detail page. Assigning VaultItem,
 * either directly or through CreditCardItem, makes the base class call the
 * SetPropertiesFromVaultItem override here. The base part sets Name and Notes; this override then
 * decrypts the card and fills the holder, number, type, expiry, verification code, PIN and ZIP
 * code. Each field has an Is...Available flag that is true when the field is non-empty, and every
 * setter raises that flag's notification along with its own.
 */
using System;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Services.Interfaces;
namespace ObroRia.ViewModels.Extension.VaultItemDetail
{
    public class CreditCardItemDetailViewModel : VaultItemDetailViewModelBase
    {
        /// <summary>
        /// Used here only to format the card number for display.
        /// </summary>
        private ICreditCardService CreditCardService { get; }
        /// <summary>
        /// Reads back null when the current item is not a credit card; assigning goes through the
        /// VaultItem setter and so refills every field.
        /// </summary>
        public CreditCardItem CreditCardItem { get => VaultItem as CreditCardItem; set => VaultItem = value; }
        /// <summary>
        /// Computed from _cardType on each read, so the CardType setter raises its notification by
        /// hand.
        /// </summary>
        public string FaviconFilePath
        {
            get
            {
                // A missing type or an empty type value falls back to the generic "other" icon.
                if (string.IsNullOrEmpty(_cardType?.Value)) return "Assets/Images/CreditCards/other.png";
                return $"Assets/Images/CreditCards/{_cardType.Value.Replace(" ", "").ToLower()}.png";
            }
        }
        #region Decrypted Properties
        private string _cardHolder;
        public string CardHolder
        {
            get => _cardHolder;
            private set
            {
                if (value != _cardHolder)
                {
                    _cardHolder = value;
                    RaisePropertyChanged(nameof(CardHolder));
                    // IsCardholderAvailable is computed from CardHolder and has no setter of its
                    // own, so it is notified here.
                    RaisePropertyChanged(() => IsCardholderAvailable);
                }
            }
        }
        public bool IsCardholderAvailable => !string.IsNullOrEmpty(CardHolder);
        private string _cardNumber;
        public string CardNumber
        {
            get => _cardNumber;
            private set
            {
                if (value != _cardNumber)
                {
                    _cardNumber = value;
                    RaisePropertyChanged(nameof(CardNumber));
                    RaisePropertyChanged(() => IsCardNumberAvailable);
                }
            }
        }
        public bool IsCardNumberAvailable => !string.IsNullOrEmpty(CardNumber);
        private string _formattedCardNumber;
        public string FormattedCardNumber
        {
            get => _formattedCardNumber;
            private set
            {
                if (value != _formattedCardNumber)
                {
                    _formattedCardNumber = value;
                    RaisePropertyChanged(nameof(FormattedCardNumber));
                }
            }
        }
        /// <summary>
        /// Gives an empty string when no type is set, so IsCardTypeAvailable turns false.
        /// </summary>
        public string CardTypeString => _cardType?.Value ?? "";
        public bool IsCardTypeAvailable => !string.IsNullOrEmpty(CardTypeString);
        private CreditCardItemType _cardType;
        public CreditCardItemType CardType
        {
            get => _cardType;
            set
            {
                if (value != _cardType)
                {
                    _cardType = value;
                    RaisePropertyChanged(nameof(CardType));
                    RaisePropertyChanged(nameof(CardTypeString));
                    RaisePropertyChanged(() => IsCardTypeAvailable);
                    // CardTypeString, IsCardTypeAvailable and FaviconFilePath are all read from
                    // _cardType, so each of them is refreshed when the type changes.
                    RaisePropertyChanged(() => FaviconFilePath);
                }
            }
        }
        private string _expiryDate;
        public string ExpiryDate
        {
            get => _expiryDate;
            set
            {
                if (value != _expiryDate)
                {
                    _expiryDate = value;
                    RaisePropertyChanged(nameof(ExpiryDate));
                    RaisePropertyChanged(() => IsExpiryDateAvailable);
                }
            }
        }
        public bool IsExpiryDateAvailable => !string.IsNullOrEmpty(ExpiryDate);
        private string _verificationCode;
        public string VerificationCode
        {
            get => _verificationCode;
            private set
            {
                if (value != _verificationCode)
                {
                    _verificationCode = value;
                    RaisePropertyChanged(nameof(VerificationCode));
                    RaisePropertyChanged(() => IsVerificationCodeAvailable);
                }
            }
        }
        public bool IsVerificationCodeAvailable => !string.IsNullOrEmpty(VerificationCode);
        private string _pin;
        public string Pin
        {
            get => _pin;
            private set
            {
                if (value != _pin)
                {
                    _pin = value;
                    RaisePropertyChanged(nameof(Pin));
                    RaisePropertyChanged(() => IsPinAvailable);
                }
            }
        }
        public bool IsPinAvailable => !string.IsNullOrEmpty(Pin);
        private string _zipCode;
        public string ZipCode
        {
            get => _zipCode;
            set
            {
                if (value != _zipCode)
                {
                    _zipCode = value;
                    RaisePropertyChanged(nameof(ZipCode));
                    RaisePropertyChanged(() => IsZipCodeAvailable);
                }
            }
        }
        public bool IsZipCodeAvailable => !string.IsNullOrEmpty(ZipCode);
        #endregion
        public CreditCardItemDetailViewModel(INavigationService navigationService, IVaultService vaultService, IVaultItemService vaultItemService, ICreditCardService creditCardService) : base(navigationService, vaultService, vaultItemService)
        {
            CreditCardService = creditCardService;
        }
        protected override void SetPropertiesFromVaultItem(Models.VaultItems.VaultItem item)
        {
            base.SetPropertiesFromVaultItem(item);
            // The base call has already set Name and Notes; for any other item type the card
            // fields keep their previous values.
            if (!(item is CreditCardItem creditCardItem)) return; //set general info based on vault item
            // May return null, and each field below falls back when it does: to an empty string
            // for the holder, number and expiry, and to null for the code, PIN and ZIP code.
            var decrypted = VaultItemService.DecryptCreditCard(creditCardItem);
            // The type comes from unencrypted metadata, so it is shown even when decryption yields
            // nothing.
            CardType = creditCardItem.CreditCardMetadata.CardType;
            CardHolder = decrypted?.Cardholder ?? "";
            CardNumber = decrypted?.CardNumber ?? "";
            // Must run after CardNumber is assigned, because it formats the value just stored.
            FormattedCardNumber = CreditCardService.FormatCardNumber(CardNumber);
            // A zero month or zero year means no expiry is shown; otherwise the month is padded to
            // two digits and the year to four, so month 7 becomes "07".
            ExpiryDate = decrypted == null || decrypted.ExpiryMonth == 0 || decrypted.ExpiryYear == 0 ? "" : $"{decrypted.ExpiryMonth:D2}/{decrypted.ExpiryYear:D4}";
            VerificationCode = decrypted?.VerificationCode;
            Pin = decrypted?.Pin;
            ZipCode = decrypted?.ZipCode;
            // Decrypted notes take priority; when they are empty, the metadata notes already set
            // by the base call are kept.
            Notes = string.IsNullOrEmpty(decrypted?.Notes) ? creditCardItem.CreditCardMetadata.Notes : decrypted.Notes;
        }
        public void UpdateDateFilled() //updates the date filled change for the credit card metadata
        {
            // Requires VaultItem to be a CreditCardItem; the cast throws for any other item type.
            UpdateCreditCardDateFilledChange((CreditCardItem)VaultItem);
        }
    }
}
