/*
 * Onboarding import step that reuses the settings import splash view model and turns on its skip
 * message.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Client.Settings.Import;

namespace ObroRia.App.Pages.Client.Onboarding
{
    public partial class OnboardingImport
    {
        protected override SettingsImportSplashViewModel ViewModel => DataContext as OnboardingImportViewModel;

        public OnboardingImport()
        {
            InitializeComponent();

            // Relies on InitializeComponent having set an OnboardingImportViewModel as
            // DataContext; otherwise ViewModel is null here.
            ViewModel.ShowSkipMessage = true;
        }
    }
}
