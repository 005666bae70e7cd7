using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Passwords;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// Sign-in on a new device with the email, the master password and the new device key that
    /// the previous page received (typed, or scanned as a QR code, which also gives the email).
    /// </summary>
    public class LoginViewModel : AuthenticationViewModel
    {
        private bool _chomped;

        private IHivemindService HivemindService { get; }

        public string NewDeviceKey { get; private set; }

        /// <summary>
        /// True once a scanned QR code filled in the device details, which the page animates.
        /// </summary>
        public bool Chomped
        {
            get => _chomped;
            private set
            {
                if (value != _chomped)
                {
                    _chomped = value;
                    RaisePropertyChanged();
                }
            }
        }

        public LoginViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IVaultService vaultService,
            IAchievementService achievementService,
            IDiagnosticService diagnosticService,
            IHivemindService hivemindService) : base(navigationService, authenticationService, vaultService)
        {
            HivemindService = hivemindService;
        }

        protected override void OnNavigatedTo(object param)
        {
            switch (param)
            {
                case string newDeviceKey:
                    NewDeviceKey = newDeviceKey;
                    break;
                case NewDeviceInfo deviceInfo:
                    Email = deviceInfo.Email;
                    NewDeviceKey = deviceInfo.NewDeviceKey;
                    Chomped = true;
                    break;
            }
        }

        /// <summary>
        /// Signs in with the server, opens the local vault and moves on to the end of onboarding.
        /// Calls made while a sign-in is running are dropped.
        /// </summary>
        public async Task LoginAsync(DisposableString password)
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;
            ClearValidationSummary();

            Result result = await AuthenticationService.LoginAsync(Email, password, NewDeviceKey, false);
            if (!result.IsSuccess)
            {
                ValidationSummary = GetLoginValidationMessage(result.Error);
                IsLoading = false;
                return;
            }

            result = UnlockVault(password);
            IsLoading = false;
            if (!result.IsSuccess)
            {
                return;
            }

            await HivemindService.FinishReceiveDeviceKeyAsync();
            Navigate<OnboardingSuccessViewModel>();
        }
    }
}
