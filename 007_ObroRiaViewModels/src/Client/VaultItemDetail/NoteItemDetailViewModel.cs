/*
 * Backs the detail view of a secure note vault item, whose only content is its notes.
 * SaveVaultItem wraps the notes into decrypted content, reusing the old content when the current
 * item still decrypts, and CreateVaultItem encrypts it and builds metadata holding the name and a
 * hint derived from the notes. Creating an item also starts an achievement unlock in the
 * background. Loading decrypts the notes, and edit requests are taken only for note items.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Achievements;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.VaultItemDetail
{
    public class NoteItemDetailViewModel : VaultItemDetailViewModelBase
    {
        #region Properties
        private IAchievementService AchievementService { get; }

        /// <summary>
        /// Typed view of the base VaultItem; the getter returns null when the current item is not a
        /// note.
        /// </summary>
        public NoteItem NoteItem
        {
            get => VaultItem as NoteItem;
            set
            {
                VaultItem = value;
            }
        }

        /// <summary>
        /// Notes always use the same fixed icon and a transparent placeholder, so nothing depends
        /// on a website.
        /// </summary>
        public string FaviconFilePath => "Assets/Images/SecureNote.png";
        public string FaviconPlaceholderColour => "transparent";
        #endregion

        #region Constructor
        public NoteItemDetailViewModel(INavigationService navigationService,
                                       IVaultService vaultService,
                                       IVaultItemService vaultItemService,
                                       IAuthenticationService authenticationService,
                                       IAchievementService achievementService,
                                       IApiClientService apiClientService) : base(navigationService,
                                                                                         vaultService,
                                                                                         vaultItemService,
                                                                                         authenticationService,
                                                                                         apiClientService)
        {
            AchievementService = achievementService;
            ItemType = VaultItemType.NoteItem.Value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds on the old content when the current note still decrypts, otherwise starts from
        /// the notes alone, then passes the result to the base save.
        /// </summary>
        public void SaveVaultItem(string notes)
        {
            DecryptedNoteItemContent content;

            if (HasOldContent(NoteItem, out DecryptedNoteItemContent oldContent))
            {
                content = new DecryptedNoteItemContent(oldContent, notes);
            }
            else
            {
                content = new DecryptedNoteItemContent(notes);
            }

            SaveVaultItem(content);
        }

        /// <summary>
        /// Returns false, with content null, when there is no note or it cannot be decrypted.
        /// </summary>
        private bool HasOldContent(NoteItem item, out DecryptedNoteItemContent content)
        {
            content = null;

            if (item == null)
            {
                return false;
            }

            content = VaultItemService.DecryptNoteItem(item);

            return content != null;
        }

        protected override VaultItem CreateVaultItem(string uuid, string vaultUuid, string itemUuid, string previousUuid, string keyGenerator, DecryptedVaultItemContent decryptedContent, VaultItemMetadata oldMetadata = null)
        {
            // Returns null for content that is not note content, and also when encryption does not
            // yield note content.
            if (!(decryptedContent is DecryptedNoteItemContent))
            {
                return null;
            }

            NoteItemContent noteItemContent = VaultItemService.EncryptContent(decryptedContent, keyGenerator) as NoteItemContent;

            if (noteItemContent == null)
            {
                return null;
            }

            NoteItemMetadata metadata;

            // The hint is derived from the new notes in both branches. Old note metadata is
            // carried into the new metadata when present; otherwise only the hint and name are
            // set.
            if (oldMetadata is NoteItemMetadata oldNoteMetadata)
            {
                metadata = new NoteItemMetadata(old: oldNoteMetadata,
                                                hint: decryptedContent != null ? VaultItemService.GetNoteHintText(decryptedContent.Notes) : null,
                                                name: Name,
                                                multiplier: string.Empty);
            }
            else
            {
                metadata = new NoteItemMetadata(hint: decryptedContent != null ? VaultItemService.GetNoteHintText(decryptedContent.Notes) : null,
                                                name: Name);
            }

            var created = new NoteItem(uuid, vaultUuid, itemUuid, previousUuid, keyGenerator, metadata, noteItemContent);

            if (created != null)
            {
                // The unlock runs on the thread pool and is not awaited, so the new note is
                // returned without waiting for it.
                Task.Run(async () => await AchievementService.UnlockAchievementAsync(AchievementId.AddSecureNote));
            }

            return created;
        }

        protected override void SetPropertiesFromVaultItem(VaultItem vaultItem)
        {
            base.SetPropertiesFromVaultItem(vaultItem);

            if (vaultItem is NoteItem noteItem)
            {
                // An undecryptable note shows empty notes instead of null.
                Notes = VaultItemService.DecryptNoteItem(noteItem)?.Notes ?? string.Empty;
            }
        }

        protected override void HandleEditVaultItemMessage(EditVaultItemDetailMessage m)
        {
            // Only note items are taken. The item is assigned before EditCommand runs so that
            // editing starts with it loaded.
            if (m.Item is NoteItem)
            {
                VaultItem = m.Item;
                EditCommand.Execute(null);
            }
        }
        #endregion
    }
}
