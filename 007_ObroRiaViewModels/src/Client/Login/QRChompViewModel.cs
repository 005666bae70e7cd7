/*
 * Receives a scanned new-device payload and passes it on to login. The view calls Loaded to open
 * the ScanQR stage and calls Chomp with each decoded text. Chomp parses the text as NewDeviceInfo
 * JSON, the form AddNewDeviceCameraViewModel produces, and keeps it only when both email and key
 * are present. ContinueCommand then hands the kept NewDeviceInfo to LoginViewModel, while Manual
 * and Cancel close the stage as Skipped or Back.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using ObroRia.Services.Interfaces;
using ObroRia.Models.Passwords;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Login
{
    public class QRChompViewModel : NavigationViewModel
    {
        private RelayCommand _cancelCommand;
        private RelayCommand _continueCommand;
        private RelayCommand _manualCommand;

        private IHivemindService HivemindService { get; set; }
        public RelayCommand CancelCommand => _cancelCommand ?? (_cancelCommand = new RelayCommand(Cancel));
	    public RelayCommand ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand(Continue));
        public RelayCommand ManualCommand => _manualCommand ?? (_manualCommand = new RelayCommand(Manual));

        private NewDeviceInfo DeviceInfo { get; set; }

        public QRChompViewModel(INavigationService navigationService, IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;
        }

        public void Loaded()
        {
            HivemindService.StartReceiveDeviceKeyStage(NewDeviceKeyStages.ScanQR);
        }

        /// <summary>
        /// Returns true only for JSON that yields a NewDeviceInfo with a non-empty NewDeviceKey and
        /// Email. A null result (for example the text null), an empty field or a JsonException all
        /// return false and leave any earlier DeviceInfo untouched.
        /// </summary>
        public bool Chomp(string body)
        {
            try
            {
                var deviceInfo = JsonConvert.DeserializeObject<NewDeviceInfo>(body);
                if(deviceInfo != null && !string.IsNullOrEmpty(deviceInfo.NewDeviceKey) && !string.IsNullOrEmpty(deviceInfo.Email))
                {
                    DeviceInfo = deviceInfo;
                    return true;
                }
            }
            catch (JsonException)
            {
                //fail silently
            }

            return false;
        }

        private void Continue()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Success);
            // Without a stored DeviceInfo no navigation happens, although the stage has already
            // been finished as Success above.
            if (DeviceInfo != null)
            {
                Navigate<LoginViewModel>(DeviceInfo);
            }
        }

        private void Manual()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Skipped);
            // No parameter is passed, so EnterNewDeviceKeyViewModel keeps its current
            // UsingBackupKit value when choosing its stage.
            Navigate<EnterNewDeviceKeyViewModel>();
        }

        private void Cancel()
        {
            HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Back);
            NavigateBack();
        }
    }
}
