/*
 * Lets the user type a new-device key, read either from another device or from a backup kit, and
 * checks it before login. On arrival, OnNavigatedTo takes an optional bool saying whether the
 * backup kit is used and opens the matching Hivemind receive-device-key stage. ContinueCommand and
 * BackCommand close that stage with Success or Back before navigating. A key that passes
 * IEncryptionService verification goes to LoginViewModel as a string; a failing key keeps the user
 * here with ValidationSummary set.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.ViewModels.Resources;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Login
{
    public class EnterNewDeviceKeyViewModel : NavigationViewModel
    {
        private bool _usingBackupKit;
        private string _validationSummary;

        private IEncryptionService EncryptionService { get; }
        private IHivemindService HivemindService { get; }
        
        public string HelpLink => "https://help.product.example";

        public bool UsingBackupKit
        {
            get => _usingBackupKit;
            set
            {
                if(value != _usingBackupKit)
                {
                    _usingBackupKit = value;
                    RaisePropertyChanged(nameof(UsingBackupKit));
                }
            }
        }

        public string ValidationSummary
        {
            get => _validationSummary;
            set
            {
                if(value != _validationSummary)
                {
                    _validationSummary = value;
                    RaisePropertyChanged(nameof(ValidationSummary));
                }
            }
        }

        private RelayCommand _backCommand;
        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(Back));

        private RelayCommand<string> _continueCommand;
        public RelayCommand<string> ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand<string>(Continue));

        public EnterNewDeviceKeyViewModel(INavigationService navigationService, IEncryptionService encryptionService, IHivemindService hivemindService) : base(
            navigationService)
        {
            EncryptionService = encryptionService;
            HivemindService = hivemindService;
        }

        /// <summary>
        /// Only the IsSuccess flag of the service result is used; any error detail it carries is
        /// dropped.
        /// </summary>
        public bool VerifyNewDeviceKey(string newDeviceKey)
        {
            return EncryptionService.VerifyNewDeviceKey(newDeviceKey).IsSuccess;
        }

        private void Continue(string newDeviceKey)
        {
            if(VerifyNewDeviceKey(newDeviceKey))
            {
                HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
                // Here LoginViewModel receives the raw key string, whereas QRChompViewModel passes
                // it a whole NewDeviceInfo, so LoginViewModel gets either type as its parameter.
                Navigate<LoginViewModel>(newDeviceKey);
            }
            else
            {
                // On a malformed key the stage is left open, so a later successful retry or Back
                // is what finishes it.
                ValidationSummary = ErrorStrings.MalformedNewDeviceKey;
            }
        }

        private void Back()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Back);
            NavigateBack();
        }

        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);

            // When param is not a bool, as from QRChompViewModel.Manual which passes none,
            // UsingBackupKit keeps whatever value it already had.
            if (param is bool usingBackupKit)
            {
                UsingBackupKit = usingBackupKit;
            }

            HivemindService.StartReceiveDeviceKeyStage(UsingBackupKit ? NewDeviceKeyStages.EnterNewDeviceKeyBackupKit : NewDeviceKeyStages.EnterNewDeviceKeyManually);
        }
    }
}
