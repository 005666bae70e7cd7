/*
 * Shows a secure note by decrypting its text into NoteContent whenever the base assigns a new
 * VaultItem. Its icon path is fixed and does not depend on the item.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Extension.VaultItemDetail
{
    public class NoteItemDetailViewModel : VaultItemDetailViewModelBase
    {
        /// <summary>
        /// Keeps its own reference to the same service it passes to the base constructor.
        /// </summary>
        private IVaultItemService VaultItemService { get; }
        public NoteItem NoteItem { get => VaultItem as NoteItem; set => VaultItem = value; }
        #region Bindable Properties
        private string _noteContent;
        public string NoteContent
        {
            get => _noteContent;
            set
            {
                // Unlike the other setters here, this one raises a notification even when the
                // value is unchanged.
                _noteContent = value;
                RaisePropertyChanged(nameof(NoteContent));
            }
        }
        #endregion
        public string FaviconFilePath => "Assets/Images/SecureNote.png";
        public NoteItemDetailViewModel(INavigationService navigationService, IVaultService vaultService, IVaultItemService vaultItemService) : base(navigationService, vaultService, vaultItemService)
        {
            VaultItemService = vaultItemService;
        }
        protected override void SetPropertiesFromVaultItem(Models.VaultItems.VaultItem item)
        {
            base.SetPropertiesFromVaultItem(item);
            if (!(item is NoteItem noteItem)) return;
            // A null decryption result or null notes give an empty string.
            NoteContent = VaultItemService.DecryptNoteItem(noteItem)?.Notes??string.Empty;
        }
    }
}
