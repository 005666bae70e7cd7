/*
 * Base page for the import splash screen that forwards its skip and import-from-another-manager
 * clicks to the view model; skip passes along whether the app reports a connected extension.
 */
using System.Windows;
using ObroRia.ViewModels.Client.Settings.Import;

namespace ObroRia.App.Pages.Shared
{
    public abstract class ImportSplashPageBase : System.Windows.Controls.Page
    {
        protected abstract SettingsImportSplashViewModel ViewModel { get; }

        protected bool IsExtensionConnected => ((App)Application.Current).IsExtensionConnected;

        protected void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SkipCommand.Execute(IsExtensionConnected);
        }

        protected void ImportFromAnotherPasswordManager_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.NavigateToCSVImport();
        }
    }
}
