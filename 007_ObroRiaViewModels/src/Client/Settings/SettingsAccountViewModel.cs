/*
 * Backs the account page of the settings screen. It shows the app version, the signed-in email,
 * the plan label and a trial countdown, and exposes commands that either navigate to another page
 * or broadcast a message for another part of the app to act on. Plan state is computed once in the
 * constructor. UpdateAccountState recomputes it when the account service raises a premium or trial
 * change, but only between the load and unload commands, which attach and detach those handlers in
 * pairs. GetUpgradeLinkAsync asks the API service for a link and turns a failure into an error
 * banner and a null result.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Services;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Settings
{
    public class SettingsAccountViewModel : NavigationViewModel
    {
        private RelayCommand _logOutCommand;
        private RelayCommand _changeEmailCommand;
        private RelayCommand _changePasswordCommand;
        private RelayCommand _addNewDeviceCommand;
        private RelayCommand _createBackupKitCommand;
        private RelayCommand _exportCommand;
        private RelayCommand _checkForUpdateCommand;
        private RelayCommand _sendReportCommand;
        private bool _isTrial;
        private bool _isPremium;
        private string _trialTimeRemaining;
        private string _accountType;

        private IAppConfiguration AppConfig { get; set; }
        private IAccountInfoService AccountInfo { get; set; }
        private IApiClientService ApiClientService { get; set; }
        private IAuthenticationService AuthService { get; set; }

        public string Version
        {
            // On the Live stream this is the localized version label followed by AppVersion; on
            // any other stream the text " Beta" is appended.
            get => $"{Strings.Version} {AppConfig.AppVersion}{(AppConfig.Stream == BuildStream.Live ? "" : " Beta")}";
        }

        /// <summary>
        /// Falls back to an empty string when no account is current, so bindings never receive
        /// null.
        /// </summary>
        public string Email => AccountInfo.GetCurrentAccount() ?? "";

        public string Help
        {
            get => "https://help.example/";
        }

        /// <summary>
        /// Each command is created on first access and cached in its field; the false argument is
        /// MVVM Light's keepTargetAlive, so the command holds its action weakly.
        /// </summary>
        public RelayCommand LogOutCommand =>
            _logOutCommand ?? (_logOutCommand = new RelayCommand(Logout, false));

        public RelayCommand ChangeEmailCommand =>
            _changeEmailCommand ?? (_changeEmailCommand = new RelayCommand(() => Navigate<ChangeEmailViewModel>(), false));
        public RelayCommand ChangePasswordCommand =>
            _changePasswordCommand ?? (_changePasswordCommand =
            new RelayCommand(() => Navigate<ChangePasswordConfirmOldPasswordViewModel>(), false));

        /// <summary>
        /// These commands only broadcast a message on the default messenger; whichever recipient
        /// handles it opens the window or starts the work.
        /// </summary>
        public RelayCommand AddNewDeviceCommand =>
            _addNewDeviceCommand ?? (_addNewDeviceCommand =
            new RelayCommand(() => Messenger.Default.Send(new AddNewDeviceMessage()), false));

        public RelayCommand CreateBackupKitCommand =>
            _createBackupKitCommand ?? (_createBackupKitCommand =
            new RelayCommand(() => Messenger.Default.Send(new ShowBackupKitWindowMessage()), false));

        public RelayCommand ExportCommand =>
            _exportCommand ?? (_exportCommand =
            new RelayCommand(() => Messenger.Default.Send(new ShowExportWindowMessage()), false));

        /// <summary>
        /// Passes the Settings window type along with the update-check request.
        /// </summary>
        public RelayCommand CheckForUpdateCommand =>
            _checkForUpdateCommand ?? (_checkForUpdateCommand =
            new RelayCommand(()=>Messenger.Default.Send(new CheckForUpdateMessage(ObroRia.Models.Client.WindowType.Settings)),
                false));
        public RelayCommand SendReportCommand =>
            _sendReportCommand ?? (_sendReportCommand =
            new RelayCommand(()=>Messenger.Default.Send(new ReportLogMessage()), false));

        /// <summary>
        /// The four state setters are private and skip equal values, so change notifications fire
        /// only when UpdateAccountState actually alters a value.
        /// </summary>
        public bool IsTrial
        {
            get => _isTrial;
            private set
            {
                if (value == _isTrial)
                    return;
                _isTrial = value;
                RaisePropertyChanged();
            }
        }

        public bool IsPremium
        {
            get => _isPremium;
            private set
            {
                if (value == _isPremium)
                    return;
                _isPremium = value;
                RaisePropertyChanged();
            }
        }

        public string TrialTimeRemaining
        {
            get => _trialTimeRemaining;
            private set
            {
                if (value == _trialTimeRemaining)
                    return;
                _trialTimeRemaining = value;
                RaisePropertyChanged();
            }
        }

        public string AccountType
        {
            get => _accountType;
            private set
            {
                if (value == _accountType)
                    return;
                _accountType = value;
                RaisePropertyChanged();
            }
        }

        public SettingsAccountViewModel(INavigationService navigationService, IAppConfiguration appConfiguration, IAccountInfoService accountInfoService,
                                        IAuthenticationService authenticationService, IApiClientService apiClientService)
            : base(navigationService)
        {
            AppConfig = appConfiguration;
            AccountInfo = accountInfoService;
            AuthService = authenticationService;
            ApiClientService = apiClientService;
            // Computed here so the properties hold values before the load command subscribes to
            // change events.
            UpdateAccountState();
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            // Both events share one handler because either change can alter every derived
            // property; ExecuteUnloadCommand removes the same pair.
            AccountInfo.IsPremiumChanged += AccountInfo_PaymentInfoChanged;
            AccountInfo.IsTrialChanged += AccountInfo_PaymentInfoChanged;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            AccountInfo.IsTrialChanged -= AccountInfo_PaymentInfoChanged;
            AccountInfo.IsPremiumChanged -= AccountInfo_PaymentInfoChanged;
        }

        private void AccountInfo_PaymentInfoChanged(object sender, Services.Events.PaymentInfoChangedEventArgs e)
        {
            UpdateAccountState();
        }

        private void UpdateAccountState()
        {
            IsTrial = AccountInfo.IsTrial();
            IsPremium = AccountInfo.IsPremium();

            // Premium alone decides the label, whatever the trial status.
            AccountType = IsPremium ? Strings.ObroRiaPremium : Strings.ObroRiaFree;

            var trialEndDate = AccountInfo.FullVersionUntil();
            // Non-trial accounts and trials without an end date show no countdown.
            if (!IsTrial || trialEndDate == null)
            {
                TrialTimeRemaining = "";
                return;
            }

            TimeSpan timeRemaining = trialEndDate.Value.Subtract(DateTime.UtcNow);
            // One day or less, including an end date already past, shows the last-day text; for
            // example 0.4 days or -2 days both land here.
            if (timeRemaining.TotalDays <= 1)
            {
                TrialTimeRemaining = Strings.FreeTrialLastDay;
            }
            else
            {
                // Partial days round up: 2.3 days remaining becomes 3 in the formatted text.
                TrialTimeRemaining = string.Format(Strings.FreeTrialDaysLeftFormat, (int)Math.Ceiling(timeRemaining.TotalDays));
            }
        }

        private void Logout()
        {
            // Logout is only requested by message; this view model does not sign out itself.
            Messenger.Default.Send(new LogoutMessage());
        }

        /// <summary>
        /// Returns the link on success; on failure it shows a generic connection error banner and
        /// returns null, so callers must check for null.
        /// </summary>
        public async Task<string> GetUpgradeLinkAsync()
        {
            var linkResult = await ApiClientService.GetAccountLinkAsync();
            if (linkResult.IsSuccess)
            {
                return linkResult.Value;
            }
            else
            {
                MessengerInstance.Send(new ShowErrorBannerMessage(ErrorStrings.GenericConnection));
                return default;
            }
        }
    }
}
