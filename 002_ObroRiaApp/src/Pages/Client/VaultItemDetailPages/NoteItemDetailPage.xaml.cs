/*
 * Code-behind for the secure note detail page, which copies view-model notes into the editor and
 * saves the edited text back. Entering edit mode fills NotesEdit from the view model and focuses a
 * field; if the page is not loaded yet, this waits in AfterLoadedActions. Unloading detaches from
 * the view model and clears the notes from both the view model and the editor.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Messages;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class NoteItemDetailPage
    {
	    private NoteItemDetailViewModel ViewModel => DataContext as NoteItemDetailViewModel;

	    public NoteItemDetailPage()
	    {
		    InitializeComponent();
			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
	    }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the change into edit mode is acted on. Leaving edit mode changes nothing here.
            if (args.PropertyName.Equals(nameof(LoginItemDetailViewModel.EditMode)))
            {
                if (ViewModel.EditMode)
                {
                    if (IsLoaded)
                    {
						EnterEditMode();
                    }
                    else
                    {
                        AfterLoadedActions.Enqueue(EnterEditMode);
                    }
                }
            }
        }

        private void NoteItemDetailPage_Unloaded(object sender, RoutedEventArgs e)
        {
	        ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
	        // Removes the note text from memory held by the view model and the text box once the
	        // page is gone.
	        ViewModel.Notes = null;
	        this.NotesEdit.Clear();
        }

		private void EnterEditMode()
		{
			this.NotesEdit.Text = this.ViewModel.Notes;
			SetFocusOnEdit();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			ViewModel?.CancelEditCommand.Execute(null);
		}

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes));
        }

        private void SetFocusOnEdit()
        {
            // An item with no NoteItem gets focus on its name first. An existing item gets focus
            // in the notes editor.
            if (ViewModel.NoteItem == null)
            {
                NameTextBox.Focus();
            }
            else
            {
                NotesEdit.Focus();
            }
            ScrollViewer.ScrollToTop();
        }

        public override void AddNewVaultItem()
        {
            ViewModel.AddNewVaultItem();
        }

        private void NotesEdit_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Keeps the view model's note edit count in step with the editor's text length.
            ViewModel.NoteEditCount = NotesEdit.TextLength();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
			SaveItem();
        }

        protected override void SaveItem()
        {
	        this.ViewModel?.SaveVaultItem(NotesEdit.Text);
        }

		private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // If changed in height, and focus is on the note edit field, and cursor is at end of text (or the text is empty)
            if (e.ExtentHeightChange != 0 && Keyboard.FocusedElement == NotesEdit && (NotesEdit.SelectionStart == NotesEdit.Text.Length))
            {
                ScrollViewer.ScrollToBottom();
            }
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            ShowShareDialog();
        }
    }
}
