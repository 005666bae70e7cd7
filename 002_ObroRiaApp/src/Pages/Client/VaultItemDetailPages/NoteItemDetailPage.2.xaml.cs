/*
 * Fills the read-only and editable notes boxes from the view model's decrypted notes.
 * UpdateNotesField runs on load and whenever VaultItem or EditMode changes, writing into NotesEdit
 * in edit mode and into Notes otherwise. Both boxes are cleared on unload, and the edit box is
 * emptied on cancel and after save.
 */
using System;
using System.Windows;
using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.ViewModels.Client.VaultItemDetail;
using System.ComponentModel;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class NoteItemDetailPage
    {
        private NoteItemDetailViewModel ViewModel => DataContext as NoteItemDetailViewModel;

        public NoteItemDetailPage()
        {
            InitializeComponent();
            // DataContext must already be a NoteItemDetailViewModel at this point, or the
            // constructor throws.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }
        
        #region Event handling
        
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ViewModel.VaultItem))
            || args.PropertyName.Equals(nameof(ViewModel.EditMode)))
            {
               UpdateNotesField();
            }
        }
        
        private void NoteItemDetailPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            UpdateNotesField();
        }

        private void NoteItemDetailPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            Notes.Clear();
            NotesEdit.Clear();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The edit box is emptied before the cancel command runs, so the discarded text does
            // not stay in the control.
            NotesEdit.Text = null;
            ViewModel?.CancelEditCommand.Execute(null);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {   
            // The edited text is read before the box is cleared.
            ViewModel?.SaveVaultItem(new DecryptedNoteItemContent(NotesEdit.Text));
            NotesEdit.Clear();
        }
        
        #endregion Event handling

        #region Private methods
        
        private void UpdateNotesField()
        {
            using (var notes = ViewModel.GetNoteItemNotes())
            {
                // When no notes are returned, both boxes keep whatever they already held.
                if (notes == null)
                {
                    return;
                }
                
                var chars = notes.GetChars();
                // Only the box for the current mode is written; for example, in edit mode Notes
                // keeps its earlier text.
                if (ViewModel.EditMode)
                {
                    NotesEdit.Text = new string(chars);
                }
                else
                {
                    Notes.Text = new string(chars);
                }
                // The temporary char array is zeroed once the string has been built.
                Array.Clear(chars, 0, chars.Length);
            }
        }
        
        #endregion
    }
}
