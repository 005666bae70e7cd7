using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Settings.Import;
using System.Windows;

namespace ObroRia.App.Pages.Client.Settings.Import
{
    /// <summary>
    /// Interaction logic for SettingsImportSplashPage.xaml
    /// </summary>
    public partial class SettingsImportSplashPage : ImportSplashPageBase
    {
        /// <summary>
        /// Gets the view model
        /// </summary>
        protected override SettingsImportSplashViewModel ViewModel => DataContext as SettingsImportSplashViewModel;

        /// <summary>
        /// Public C-tor
        /// </summary>
        public SettingsImportSplashPage()
        {
            // Creates the SettingsImportSplashViewModel from XAML. ViewModel is null until this
            // call returns.
            InitializeComponent();
        }
    }
}
