using System.Windows.Controls;
using ObroRia.App.Services;
using ObroRia.Models;
using ObroRia.Services.Implementations;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client.Settings.Import;

namespace ObroRia.App.Pages.Shared
{
    public abstract class ImportSplashPageBase: Page
    {
        protected abstract SettingsImportSplashViewModel ViewModel { get; }

        protected bool IsExtensionConnected => ((App) System.Windows.Application.Current).IsExtensionConnected;

        protected void SkipButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The extension connection state is read at click time and passed as the command
            // parameter.
            ViewModel.SkipCommand.Execute(IsExtensionConnected);
        }

        protected void ImportFromAnotherPasswordManager_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.NavigateToCSVImport();
        }
    }
}
