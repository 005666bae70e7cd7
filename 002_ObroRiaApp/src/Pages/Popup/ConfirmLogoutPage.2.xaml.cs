/*
 * Code-behind for a logout confirmation popup. Log Out raises the shared popup callback command
 * with the Log Out button as its target and then closes the hosting window. Cancel closes the
 * window without raising anything.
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
    /// Interaction logic for ConfirmLogoutPage.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ConfirmLogoutPage : Page
    {
       
        public ConfirmLogoutPage()
        {
            InitializeComponent();
        }

        private void Close()
        {
            // When the page has no hosting window, GetWindow gives null and the call is skipped.
            Window.GetWindow(this)?.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            Commands.Commands.PopupCallbackCommand.Execute(null, LogOutButton);
            Close();
        }
    }
}
