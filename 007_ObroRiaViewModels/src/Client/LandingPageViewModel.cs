using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Client.Login;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// First onboarding page: the user creates an account or signs in to an existing one on this
    /// device, which starts the matching Hivemind onboarding tracking.
    /// </summary>
    public class LandingPageViewModel : NavigationViewModel
    {
        private RelayCommand _createAccountCommand;
        private RelayCommand _loginCommand;

        private IHivemindService HivemindService { get; }

        public RelayCommand CreateAccountCommand => _createAccountCommand ?? (_createAccountCommand = new RelayCommand(CreateAccount));

        public RelayCommand LoginCommand => _loginCommand ?? (_loginCommand = new RelayCommand(Login));

        public LandingPageViewModel(INavigationService navigationService, IHivemindService hivemindService, IPersistenceService persistenceService)
            : base(navigationService)
        {
            HivemindService = hivemindService;
        }

        private void CreateAccount()
        {
            HivemindService.StartNewAccountOnboarding();
            Navigate<CreateAccountViewModel>();
        }

        /// <summary>
        /// Signing in on a new device first needs its new device key, so the receive-key flow
        /// starts here and its pages end on the login page.
        /// </summary>
        private void Login()
        {
            HivemindService.StartExistingAccountOnboarding();
            HivemindService.StartReceiveDeviceKey();
            Navigate<SelectDeviceViewModel>();
        }
    }
}
