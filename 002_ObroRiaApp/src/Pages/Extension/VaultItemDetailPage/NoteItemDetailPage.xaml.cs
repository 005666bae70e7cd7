/*
 * Code-behind for a secure note view: the copy button sends the note text to the clipboard through
 * the default messenger with false as the second argument, and unloading sets the view model's
 * note content to null.
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    public partial class NoteItemDetailPage
    {
        /// <summary>
        /// Convenience accessor for casting the datacontext to a viewmodel
        /// </summary>
        private NoteItemDetailViewModel ViewModel => DataContext as NoteItemDetailViewModel;

        public NoteItemDetailPage()
        {
            InitializeComponent();
        }

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.NoteContent, false));
        }

        private void NoteItemDetailPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.NoteContent = null;
        }
    }
}
