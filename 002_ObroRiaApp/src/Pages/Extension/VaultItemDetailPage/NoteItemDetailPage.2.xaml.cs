/*
 * Fills the Notes text box with the vault item's notes when the page loads. The notes come from
 * the view model as a DisposableString, and nothing is shown when it is null.
 */
namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    using System;
    using ObroRia.Common;
    using ObroRia.ViewModels.Extension.VaultItemDetail;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for NoteItemDetailPage.xaml
    /// </summary>
    public partial class NoteItemDetailPage : Page
    {
        private NoteItemDetailViewModel ViewModel => DataContext as NoteItemDetailViewModel;

        public NoteItemDetailPage()
        {
            InitializeComponent();
        }

        private void NoteItemDetailPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            using (DisposableString notes = ViewModel.GetNoteItemNotes())
            {
                if (notes == null)
                {
                    return;
                }
                // The copied character array is zeroed after the string is built, and the
                // DisposableString is disposed when the block ends; Notes.Text keeps its own
                // string.
                char[] chars = notes.GetChars();
                Notes.Text = new string(chars);
                Array.Clear(chars, 0, chars.Length);
            }
        }
    }
}
