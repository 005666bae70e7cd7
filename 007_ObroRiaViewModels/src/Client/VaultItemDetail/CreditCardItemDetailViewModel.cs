using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Achievements;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;

namespace ObroRia.ViewModels.Client.VaultItemDetail
{
    /// <summary>
    /// View model for the detail screen of a payment card: the card fields are the encrypted
    /// content, the card type and a number hint are stored in the metadata.
    /// </summary>
    public class CreditCardItemDetailViewModel : VaultItemDetailViewModelBase
    {
        private string _cardholder;
        private string _cardNumber;
        private CreditCardItemType _cardType;
        private string _format;
        private string _expiryMonth;
        private string _expiryYear;
        private string _verificationCode;
        private string _pin;
        private string _zipCode;

        private ICreditCardService CreditCardService { get; }
        private IAchievementService AchievementService { get; }

        public CreditCardItem CreditCardItem
        {
            get => VaultItem as CreditCardItem;
            set => VaultItem = value;
        }

        public IReadOnlyList<CreditCardItemType> CardTypes => CreditCardItemType.All;

        public CreditCardItemType CardType
        {
            get => _cardType;
            set
            {
                if (value != _cardType)
                {
                    _cardType = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => CardTypeString);
                    if (EditMode)
                        HasUnsavedChanges = true;
                }
            }
        }

        public string CardTypeString => _cardType?.Name ?? "";

        public string Cardholder
        {
            get => _cardholder;
            private set => Set(ref _cardholder, value);
        }

        public string CardNumber
        {
            get => _cardNumber;
            private set => Set(ref _cardNumber, value);
        }

        /// <summary>
        /// The digit grouping of the card number, e.g. "4-4-4-4".
        /// </summary>
        public string Format
        {
            get => _format;
            private set => Set(ref _format, value);
        }

        public string ExpiryMonth
        {
            get => _expiryMonth;
            private set
            {
                if (Set(ref _expiryMonth, value))
                    RaisePropertyChanged(() => ExpiryDate);
            }
        }

        public string ExpiryYear
        {
            get => _expiryYear;
            private set
            {
                if (Set(ref _expiryYear, value))
                    RaisePropertyChanged(() => ExpiryDate);
            }
        }

        /// <summary>
        /// "MM/YYYY", or empty when the month or the year is not set.
        /// </summary>
        public string ExpiryDate => string.IsNullOrEmpty(ExpiryMonth) || string.IsNullOrEmpty(ExpiryYear) ? "" : $"{ExpiryMonth}/{ExpiryYear}";

        public string VerificationCode
        {
            get => _verificationCode;
            private set => Set(ref _verificationCode, value);
        }

        public string Pin
        {
            get => _pin;
            private set => Set(ref _pin, value);
        }

        public string ZipCode
        {
            get => _zipCode;
            private set => Set(ref _zipCode, value);
        }

        public CreditCardItemDetailViewModel(INavigationService navigationService,
                                             IVaultService vaultService,
                                             IVaultItemService vaultItemService,
                                             IAuthenticationService authenticationService,
                                             ICreditCardService creditCardService,
                                             IAchievementService achievementService,
                                             IApiClientService apiClientService) : base(navigationService,
                                                                                           vaultService,
                                                                                           vaultItemService,
                                                                                           authenticationService,
                                                                                           apiClientService)
        {
            CreditCardService = creditCardService;
            AchievementService = achievementService;
            ItemType = VaultItemType.CreditCardItem.Value;
        }

        public string FormatCardNumber(string cardNumber, string format)
        {
            return CreditCardService.FormatCardNumber(cardNumber, format);
        }

        /// <summary>
        /// The card type and grouping follow the number as it is typed.
        /// </summary>
        public void CardNumberUpdate(string cardNumber)
        {
            CardType = CreditCardService.IdentifyCreditCardType(cardNumber);
            Format = CreditCardService.GetCreditCardFormat(CardType, cardNumber.Length);
        }

        /// <summary>
        /// Throws InvalidCastException if the current VaultItem is not a CreditCardItem.
        /// </summary>
        public void UpdateDateFilled()
        {
            UpdateCreditCardDateFilledChange((CreditCardItem)VaultItem);
        }

        /// <summary>
        /// A month or year of 0 means not set.
        /// </summary>
        public void SaveVaultItem(string cardholder, string cardNumber, string verificationCode, int expiryMonth,
                                  int expiryYear, string pin, string zipCode, string notes)
        {
            var content = new DecryptedCreditCardContent(cardholder, cardNumber, verificationCode,
                expiryMonth == 0 ? (int?)null : expiryMonth, expiryYear == 0 ? (int?)null : expiryYear, pin, zipCode, notes);

            SaveVaultItem(content);
        }

        protected override VaultItem CreateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DecryptedVaultItemContent decryptedContent, VaultItemMetadata oldMetadata = null)
        {
            if (!(decryptedContent is DecryptedCreditCardContent cardContent))
            {
                return null;
            }

            if (!(VaultItemService.EncryptContent(decryptedContent, keyGenerator) is CreditCardContent creditCardContent))
            {
                return null;
            }

            var cardType = (CardType ?? CreditCardService.IdentifyCreditCardType(cardContent.CardNumber ?? ""))?.Value;
            var hint = VaultItemService.GetCreditCardHintText(cardContent.CardNumber);
            var metadata = oldMetadata is CreditCardMetadata oldCardMetadata
                ? new CreditCardMetadata(oldCardMetadata, cardType: cardType, hint: hint, name: Name)
                : new CreditCardMetadata(cardType, hint, Name, DateTime.UtcNow, DateTime.UtcNow, null);

            var created = new CreditCardItem(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, metadata, creditCardContent);

            // Fire-and-forget, like the note's achievement: a save never waits on it.
            Task.Run(async () => await AchievementService.UnlockAchievementAsync(AchievementId.AddCreditCard));

            return created;
        }

        protected override void ClearFields()
        {
            base.ClearFields();
            CardType = null;
            SetCardFields(null);
        }

        protected override void SetPropertiesFromVaultItem(VaultItem vaultItem)
        {
            base.SetPropertiesFromVaultItem(vaultItem);

            if (vaultItem is CreditCardItem creditCardItem)
            {
                CardType = creditCardItem.CreditCardMetadata.CardType;
                var decrypted = VaultItemService.DecryptCreditCard(creditCardItem);
                SetCardFields(decrypted);
                // Decrypted notes win; the metadata notes show only when those are empty.
                if (!string.IsNullOrEmpty(decrypted?.Notes))
                    Notes = decrypted.Notes;
            }
        }

        protected override void HandleEditVaultItemMessage(EditVaultItemDetailMessage m)
        {
            if (m.Item is CreditCardItem)
            {
                VaultItem = m.Item;
                EditCommand.Execute(null);
            }
        }

        private void SetCardFields(DecryptedCreditCardContent decrypted)
        {
            Cardholder = decrypted?.Cardholder ?? "";
            CardNumber = decrypted?.CardNumber ?? "";
            Format = CreditCardService.GetCreditCardFormat(CardType ?? CreditCardService.IdentifyCreditCardType(CardNumber), CardNumber.Length);
            ExpiryMonth = decrypted == null || decrypted.ExpiryMonth == 0 ? "" : $"{decrypted.ExpiryMonth:D2}";
            ExpiryYear = decrypted == null || decrypted.ExpiryYear == 0 ? "" : $"{decrypted.ExpiryYear:D4}";
            VerificationCode = decrypted?.VerificationCode ?? "";
            Pin = decrypted?.Pin ?? "";
            ZipCode = decrypted?.ZipCode ?? "";
        }
    }
}
