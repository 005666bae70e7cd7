using System.Threading.Tasks;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// Onboarding page that creates the account: the email and master password are checked, the
    /// account is registered with the server, then signed in, and its local vault created.
    /// </summary>
    public class CreateAccountViewModel : AuthenticationViewModel
    {
        /// <summary>
        /// A master password of at least this strength earns the strong-password achievement.
        /// </summary>
        private const int STRONG_PASSWORD = 60;

        private const string DEFAULT_VAULT_NAME = "Default";

        private bool _shouldClose;
        private int _passwordStrength;

        private IPasswordService PasswordService { get; }
        private IAchievementService AchievementService { get; }
        private IHivemindService HivemindService { get; }

        public string TermsOfServiceLink => "https://www.product.example/terms";

        public string PrivacyPolicyLink => "https://www.product.example/privacy";

        /// <summary>
        /// Set when the account exists but could not be opened here, so the page closes and the
        /// app continues with the unlock screen.
        /// </summary>
        public bool ShouldClose
        {
            get => _shouldClose;
            private set
            {
                if (value != _shouldClose)
                {
                    _shouldClose = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int PasswordStrength
        {
            get => _passwordStrength;
            private set
            {
                if (value != _passwordStrength)
                {
                    _passwordStrength = value;
                    RaisePropertyChanged();
                }
            }
        }

        public CreateAccountViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IVaultService vaultService,
            IPasswordService passwordService,
            IDiagnosticService diagnosticService,
            IAchievementService achievementService,
            IHivemindService hivemindService,
            IAccountInfoService accountInfoService) : base(navigationService, authenticationService, vaultService)
        {
            PasswordService = passwordService;
            AchievementService = achievementService;
            HivemindService = hivemindService;
        }

        public void StartCreateAccount()
        {
            HivemindService.StartNewAccountOnboarding();
        }

        public void StartConfirmMasterPassword()
        {
            ClearValidationSummary();
        }

        public void BackConfirmMasterPassword()
        {
        }

        public int GetPasswordStrength(DisposableString password)
        {
            PasswordStrength = PasswordService.GetPasswordStrength(password);
            return PasswordStrength;
        }

        /// <summary>
        /// Keeps the email when it is well formed; otherwise shows why it is not.
        /// </summary>
        public bool ValidateEmail(string email)
        {
            Result result = AuthenticationService.ValidateEmail(email);
            if (!result.IsSuccess)
            {
                ValidationSummary = ErrorStrings.MalformedEmail;
                return false;
            }

            Email = email;
            return true;
        }

        /// <summary>
        /// A mismatch fails with Unspecified, which keeps the confirm panel; a failed registration
        /// fails with its own error type, which sends the page back to the first panel; once the
        /// account exists, any later failure is ClosePageOrApp and the page closes.
        /// </summary>
        public async Task<Result> CreateAccountAsync(DisposableString password, DisposableString confirmPassword)
        {
            if (password != confirmPassword)
            {
                ValidationSummary = ErrorStrings.PasswordsDontMatch;
                return Result.Failure(ErrorType.Unspecified);
            }

            if (IsLoading)
            {
                return Result.Failure(ErrorType.Unspecified);
            }

            IsLoading = true;
            var strength = GetPasswordStrength(password);

            Result result = await AuthenticationService.CreateAccountAsync(Email, password);
            if (!result.IsSuccess)
            {
                ValidationSummary = GetAccountCreationValidationMessage(result.Error);
                IsLoading = false;
                return result;
            }

            result = await AuthenticationService.LoginAsync(Email, password, null, false);
            if (result.IsSuccess)
            {
                result = UnlockVault(password);
            }

            if (result.IsSuccess)
            {
                result = VaultService.CreateVault(DEFAULT_VAULT_NAME);
            }

            IsLoading = false;
            if (!result.IsSuccess)
            {
                ValidationSummary = ErrorStrings.InitVaultFailed;
                ShouldClose = true;
                return Result.Failure(ErrorType.ClosePageOrApp);
            }

            if (strength >= STRONG_PASSWORD)
            {
                Task.Run(async () => await AchievementService.UnlockAchievementAsync(AchievementId.StrongMasterPassword));
            }

            Navigate<OnboardingBackupKitViewModel>();
            return result;
        }

        private string GetAccountCreationValidationMessage(Error error)
        {
            switch (error?.SubType)
            {
                case ErrorSubType.EmailInvalidFormat:
                    return ErrorStrings.MalformedEmail;
                case ErrorSubType.Conflict:
                case ErrorSubType.AlreadyExists:
                    return ErrorStrings.EmailConflict;
                case ErrorSubType.BadRequest:
                    return ErrorStrings.BadRequestAccountCreation;
                case ErrorSubType.Forbidden:
                    return ErrorStrings.Blacklisted;
                case ErrorSubType.RateLimited:
                    return ErrorStrings.RateLimited;
                case ErrorSubType.NoInternetConnection:
                case ErrorSubType.NetworkTimedOut:
                    return ErrorStrings.GenericConnection;
            }

            return string.Format(ErrorStrings.GenericAccountCreationFormat, error);
        }
    }
}
