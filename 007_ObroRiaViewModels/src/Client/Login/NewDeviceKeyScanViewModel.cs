/*
 * Intro screen shown before scanning a new-device key with the camera. Loaded opens the PreScanQR
 * Hivemind stage, and each of the three commands closes it with its own status before moving on.
 * Back closes it as Back and returns to the previous screen. Scan closes it as Success and goes to
 * QRChompViewModel, and Manual closes it as Skipped and goes to EnterNewDeviceKeyViewModel.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.ViewModels.Shared;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;

namespace ObroRia.ViewModels.Client.Login
{
    public class NewDeviceKeyScanViewModel : NavigationViewModel
    {
	    private RelayCommand _backCommand;
        private RelayCommand _scanCommand;
        private RelayCommand _manualCommand;

	    public string HelpLink => "https://help.product.example";
        
        private IHivemindService HivemindService { get; set; }

        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(GoBack));
        public RelayCommand ScanCommand => _scanCommand ?? (_scanCommand = new RelayCommand(Scan));
        public RelayCommand ManualCommand => _manualCommand ?? (_manualCommand = new RelayCommand(Manual));

        public NewDeviceKeyScanViewModel(INavigationService navigationService, IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;
        }

        /// <summary>
        /// Nothing in this class calls Loaded, so the view has to, or the commands finish a stage
        /// this screen never started.
        /// </summary>
        public void Loaded()
        {
            HivemindService.StartReceiveDeviceKeyStage(NewDeviceKeyStages.PreScanQR);
        }

        private void GoBack()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Back);
            NavigateBack();            
        }

        private void Scan()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
            Navigate<QRChompViewModel>();
        }

        private void Manual()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Skipped);
            // The false argument tells EnterNewDeviceKeyViewModel the key is not from a backup
            // kit, so it opens its manual-entry stage.
            Navigate<EnterNewDeviceKeyViewModel>(false);
        }
    }
}
