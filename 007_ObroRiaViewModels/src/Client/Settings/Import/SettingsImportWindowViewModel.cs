/*
 * Hosts the import flow in its own window. LoadedCommand navigates to LandingPageViewModel, and
 * the Activated and Deactivated commands set IsActive to true or false. NavigateToSplash picks the
 * onboarding or settings version of the import splash.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Shared;
using GalaSoft.MvvmLight.Views;

namespace ObroRia.ViewModels.Client.Settings.Import
{
    public class SettingsImportWindowViewModel : NavigationViewModel
    {
        private bool _isActive;
        private RelayCommand _loadedCommand;
        private RelayCommand _activatedCommand;
        private RelayCommand _deactivatedCommand;

        public bool IsActive
        {
            get => _isActive;
            set
            {
                if(value != _isActive)
                {
                    _isActive = value;
                    RaisePropertyChanged(nameof(IsActive));
                }
            }
        }

        public RelayCommand LoadedCommand => _loadedCommand ?? (_loadedCommand = new RelayCommand(() => { Navigate<LandingPageViewModel>(); }));

        public RelayCommand ActivatedCommand => _activatedCommand ?? (_activatedCommand = new RelayCommand(() =>
        {
            IsActive = true;
        }));

        public RelayCommand DeactivatedCommand => _deactivatedCommand ?? (_deactivatedCommand = new RelayCommand(() =>
        {
            IsActive = false;
        }));

        /// <summary>
        /// Set by the caller before NavigateToSplash. True selects OnboardingImportViewModel, which
        /// adds onboarding stage tracking to the same splash; false selects the plain
        /// SettingsImportSplashViewModel.
        /// </summary>
        public bool ShowSkipMessage { get; set; }

        public SettingsImportWindowViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Starts as true, so the window counts as active before any Activated command runs.
            IsActive = true;
        }

        public void NavigateToSplash()
        {
            if (ShowSkipMessage)
            {
                Navigate<OnboardingImportViewModel>();
                return;
            }

            Navigate<SettingsImportSplashViewModel>();
        }
    }
}
