/*
 * Asks the user to confirm deleting a vault item, shown through the view model. Delete raises the
 * shared popup callback command and closes the window; Cancel only closes it.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.VaultItems;
using ObroRia.App.Commands;
using ObroRia.ViewModels.Popup;

namespace ObroRia.App.Pages.Popup
{
    public partial class ConfirmDeletePage : Page
    {
        private ConfirmDeleteViewModel ViewModel => DataContext as ConfirmDeleteViewModel;

        public ConfirmDeletePage(VaultItem item)
        {
            InitializeComponent();
            ViewModel.Item = item;
        }

        private void Close()
        {
            Window.GetWindow(this)?.Close();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The command is executed with the delete button as its target and a null parameter,
            // before the window closes, so whatever it triggers runs while the page is still
            // hosted.
            Commands.Commands.PopupCallbackCommand.Execute(null, DeleteButton);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
