/*
 * Opens the help target for the account settings page by passing the view model's Help string to
 * Process.Start when the help control is clicked.
 */
using System.Diagnostics;
using System.Windows;
using ObroRia.ViewModels.Client.Settings;
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client.Settings
{
    public partial class SettingsAccountPage : Page
    {
        private SettingsAccountViewModel ViewModel => DataContext as SettingsAccountViewModel;

        public SettingsAccountPage()
        {
            InitializeComponent();
        }

        private void Help_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception is swallowed, including the one thrown when DataContext is not a
                // SettingsAccountViewModel, so a failed launch leaves the page as it was.
                Process.Start(ViewModel.Help);
            }
            catch
            {
                // ignored
            }
        }
    }
}
