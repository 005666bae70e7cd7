/*
 * Code-behind for a delete confirmation popup. The constructor passes the vault item to the view
 * model bound as DataContext. Delete raises the shared popup callback command with the Delete
 * button as its target and then closes the host window, while Cancel only closes the window.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Commands;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Popup;

namespace ObroRia.App.Pages.Popup
{
    /// <summary>
    ///     Interaction logic for ConfirmDeletePage.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ConfirmDeletePage : Page
    {
        private ConfirmDeleteViewModel ViewModel => DataContext as ConfirmDeleteViewModel;

        public ConfirmDeletePage(VaultItem item)
        {
            InitializeComponent();
            // This relies on InitializeComponent having set a ConfirmDeleteViewModel as
            // DataContext; otherwise ViewModel is null and this line throws.
            ViewModel.Item = item;
        }

        private void Close()
        {
            // GetWindow returns null when the page is not hosted in a window, and then nothing is
            // closed.
            Window.GetWindow(this)?.Close();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Commands.Commands.PopupCallbackCommand.Execute(null, DeleteButton);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
