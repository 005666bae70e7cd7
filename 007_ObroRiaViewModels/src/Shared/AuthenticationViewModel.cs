using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;

namespace ObroRia.ViewModels.Shared
{
    /// <summary>
    /// Base for the pages that sign in with an email and the master password: the email, the
    /// busy flag, the validation text and the mapping of sign-in errors to messages.
    /// </summary>
    public abstract class AuthenticationViewModel : NavigationViewModel
    {
        /// <summary>
        /// New device keys are shown in groups of this many characters.
        /// </summary>
        private const int KEY_GROUP_SIZE = 5;

        private string _email;
        private bool _isLoading;
        private string _validationSummary;

        protected IAuthenticationService AuthenticationService { get; }
        protected IVaultService VaultService { get; }

        public string Email
        {
            get => _email;
            set
            {
                if (value != _email)
                {
                    _email = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string ValidationSummary
        {
            get => _validationSummary;
            set
            {
                if (value != _validationSummary)
                {
                    _validationSummary = value;
                    RaisePropertyChanged();
                }
            }
        }

        protected AuthenticationViewModel(INavigationService navigationService,
            IAuthenticationService authenticationService,
            IVaultService vaultService) : base(navigationService)
        {
            AuthenticationService = authenticationService;
            VaultService = vaultService;
        }

        public void ClearValidationSummary()
        {
            ValidationSummary = "";
        }

        /// <summary>
        /// Opens the local vault with the master password; a failure shows the wrong-password text.
        /// </summary>
        protected Result UnlockVault(DisposableString password)
        {
            Result result = VaultService.UnlockVault(password);
            if (!result.IsSuccess)
            {
                ValidationSummary = ErrorStrings.WrongPassword;
            }

            return result;
        }

        /// <summary>
        /// The message shown for a failed sign-in.
        /// </summary>
        protected string GetLoginValidationMessage(Error error)
        {
            switch (error?.SubType)
            {
                case ErrorSubType.RateLimited:
                    return ErrorStrings.RateLimited;
                case ErrorSubType.EmailInvalidFormat:
                    return ErrorStrings.MalformedEmail;
                case ErrorSubType.NullNewDeviceKey:
                    return ErrorStrings.MalformedNewDeviceKey;
                case ErrorSubType.Unauthorized:
                case ErrorSubType.Forbidden:
                case ErrorSubType.AccessDenied:
                case ErrorSubType.WRONG_PASSWORD:
                case ErrorSubType.AccountDoesntExist:
                    return ErrorStrings.WrongLogin;
                case ErrorSubType.NoInternetConnection:
                case ErrorSubType.NetworkTimedOut:
                    return ErrorStrings.ConnectionErrorLogin;
            }

            switch (error?.Type)
            {
                case ErrorType.Network:
                case ErrorType.CommunicationsError:
                    return ErrorStrings.ConnectionErrorLogin;
                case ErrorType.Encryption:
                case ErrorType.CryptographicError:
                case ErrorType.PasswordFailure:
                    return ErrorStrings.WrongLogin;
            }

            return string.Format(ErrorStrings.GenericLoginFormat, error);
        }

        /// <summary>
        /// The key in groups of five separated by dashes, e.g. "ABCDEFGHIJ" gives "ABCDE-FGHIJ".
        /// </summary>
        protected string FormatNewDeviceKey(string newDeviceKey)
        {
            if (string.IsNullOrEmpty(newDeviceKey))
            {
                return newDeviceKey;
            }

            var groups = new System.Collections.Generic.List<string>();
            for (int i = 0; i < newDeviceKey.Length; i += KEY_GROUP_SIZE)
            {
                groups.Add(newDeviceKey.Substring(i, System.Math.Min(KEY_GROUP_SIZE, newDeviceKey.Length - i)));
            }

            return string.Join("-", groups);
        }
    }
}
