/*
 * Asks the user to confirm logging out. Log out raises the shared popup callback command and then
 * closes the hosting window, while Cancel closes it without raising anything.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Commands;

namespace ObroRia.App.Pages.Popup
{
    /// <summary>
    /// Interaction logic for ConfirmLogoutPage.xaml
    /// </summary>
    public partial class ConfirmLogoutPage : Page
    {
        public ConfirmLogoutPage()
        {
            InitializeComponent();
        }

        private void Close()
        {
            Window.GetWindow(this)?.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LogOutButton_Click(object sender, RoutedEventArgs e)
        {
            // Executed with the log out button as target before Close, so the command runs while
            // the page still sits in its window.
            Commands.Commands.PopupCallbackCommand.Execute(null, LogOutButton);
            Close();
        }

        private void BackupKitButton_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
