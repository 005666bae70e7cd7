/*
 * First step of receiving a new-device key, where the user picks where the key comes from. Loaded
 * opens the SelectOtherDevice Hivemind stage. The phone, PC and backup-kit commands close it as
 * Success and route to the scan or manual-entry screens, with IsCameraAvailable deciding whether a
 * phone goes to scanning. Back instead ends the stage as Failure and also ends the whole
 * receive-device-key flow in the background.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.ViewModels.Shared;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Login
{
    public class SelectDeviceViewModel : NavigationViewModel
    {
        private bool _isCameraAvailable;
        private RelayCommand _addPhoneCommand;
        private RelayCommand _addPCCommand;
        private RelayCommand _useBackupKitCommand;
        private RelayCommand _backCommand;

        public string HelpUrl => "https://help.product.example";

        private IHivemindService HivemindService { get; set; }

        /// <summary>
        /// Set from outside this class. It defaults to false, which sends phones to manual entry
        /// instead of scanning.
        /// </summary>
        public bool IsCameraAvailable
        {
            get => _isCameraAvailable;
            set
            {
                if(value != _isCameraAvailable)
                {
                    _isCameraAvailable = value;
                    RaisePropertyChanged(nameof(IsCameraAvailable));
                }
            }
        }
        
		public RelayCommand AddPhoneCommand => _addPhoneCommand ?? (_addPhoneCommand = new RelayCommand(AddPhone));
        public RelayCommand AddPCCommand => _addPCCommand ?? (_addPCCommand = new RelayCommand(AddPC));
        public RelayCommand UseBackupKitCommand => _useBackupKitCommand ?? (_useBackupKitCommand = new RelayCommand(UseBackupKit));

        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));
        public SelectDeviceViewModel(INavigationService navigationService, IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;
        }

        public void Loaded()
        {
            HivemindService.StartReceiveDeviceKeyStage(NewDeviceKeyStages.SelectOtherDevice);
        }

        private void AddPhone()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
            // With a camera, the phone's key is scanned via NewDeviceKeyScanViewModel; without
            // one, control falls through to typing it in.
            if(IsCameraAvailable)
            {
                Navigate<NewDeviceKeyScanViewModel>();
                return;
            }

            Navigate<EnterNewDeviceKeyViewModel>(false);
        }

        private void AddPC()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
            Navigate<EnterNewDeviceKeyViewModel>(false);
        }

        private void UseBackupKit()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
            // The true argument makes EnterNewDeviceKeyViewModel open its
            // EnterNewDeviceKeyBackupKit stage instead of the manual one.
            Navigate<EnterNewDeviceKeyViewModel>(true);
        }

        private void ExecuteBackCommand()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Failure);
            // FinishReceiveDeviceKeyAsync runs on the thread pool and is not awaited. Navigation
            // back therefore happens at once, and any exception from the task is not observed
            // here.
            Task.Run(async () => await HivemindService.FinishReceiveDeviceKeyAsync());
            NavigateBack();
        }
    }
}
