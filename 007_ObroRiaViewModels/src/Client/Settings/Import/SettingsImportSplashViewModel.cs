/*
 * Drives the first screen of the import flow, where the user chooses how to import. The browser
 * search runs ImportService.BrowserImport on a background thread and hands either the found items
 * or an ImportNoResults error to the import list screen. Another path opens the CSV screen. Skip
 * goes to onboarding success or to the add-extension screen. Every navigation out of this screen
 * carries ShowSkipMessage so later screens know which mode they are in.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Import;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using System.Threading.Tasks;
using ObroRia.ViewModels.Client.Onboarding;

namespace ObroRia.ViewModels.Client.Settings.Import
{
    public class SettingsImportSplashViewModel : NavigationViewModel
    {
        #region Properties

        protected IImportService ImportService { get; set; }
        protected IHivemindService HivemindService { get; set; }

        private bool _showSkipMessage;

        public bool ShowSkipMessage
        {
            get => _showSkipMessage;
            set
            {
                if (value == _showSkipMessage) return;
                _showSkipMessage = value;
                RaisePropertyChanged(nameof(ShowSkipMessage));
            }
        }

        #endregion

        #region Constructor

        public SettingsImportSplashViewModel(INavigationService navigationService,
            IImportService importService,
            IHivemindService hivemindService)
            : base(navigationService)
        {
            ImportService = importService;
            HivemindService = hivemindService;
        }
        #endregion

        #region RelayCommands

        private RelayCommand _findLoginsCommand;
        public RelayCommand FindLoginsCommand => _findLoginsCommand ?? (_findLoginsCommand = new RelayCommand(ExecuteFindLoginsCommand));

        /// <summary>
        /// This is async void because it is a command handler. Awaiting the pool-thread import
        /// keeps the UI responsive, and navigation happens back on the caller's context once the
        /// search is done.
        /// </summary>
        protected virtual async void ExecuteFindLoginsCommand()
        {
            var importResult = await Task.Run(() => ImportService.BrowserImport());
            var evt = new ImportFlowEventArgs(ShowSkipMessage);
            if (importResult.IsSuccess)
            {
                evt.ImportItems = importResult.Value;
            }
            else
            {
                // With this error set, the target screen shows its browser error and returns
                // before it adds any items.
                evt.Error = Common.ErrorType.ImportNoResults;
                    
            }
            Navigate<SettingsImportViewModel>(evt);
        }

        private RelayCommand<bool> _skipCommand;
        public RelayCommand<bool> SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand<bool>(ExecuteSkipCommand));

        /// <summary>
        /// The bound parameter tells whether the browser extension is connected: if it is, the flow
        /// goes to the success screen; if not, to the add-extension screen.
        /// </summary>
        private void ExecuteSkipCommand(bool isExtensionConnected)
        {
            if (isExtensionConnected)
            {
                Navigate<OnboardingSuccessViewModel>();
                return;
            }
            Navigate<AddExtensionViewModel>();
        }

        public void NavigateToCSVImport()
        {
            // Only the mode flag is passed here, with no item list; the CSV screen loads its own
            // items.
            Navigate<SettingsImportCSVViewModel>(new ImportFlowEventArgs(ShowSkipMessage));
        }

        #endregion
    }
}
