/*
 * Onboarding step that shows the user their new-device key for backup and can produce a printable
 * backup kit. The constructor reads the key and email from IAccountInfoService once and splits the
 * key into KeyParts for display. GenerateBackupKit writes a QR code holding the NewDeviceInfo
 * JSON, then has IBackupKitService build the PDF from the email, the key and that image path. The
 * Start and Back methods only report the viewed backup sub-screen to Hivemind without waiting. All
 * three finishing commands go on to OnboardingImportViewModel.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using ObroRia.ViewModels.Shared;
using ObroRia.Models.Passwords;
using ObroRia.Models.Settings;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Onboarding
{
    public class OnboardingBackupKitViewModel : NavigationViewModel
    {
        private const int KEY_CHUNK_SIZE = 5;
        private string _deviceKey;
        private string _email;

        private IBackupKitService BackupKitService { get; set; }
        private IAccountInfoService AccountInfoService { get; set; }
        private IQRCodeService QRCodeService { get; set; }
        private IHivemindService HivemindService { get; set; }

        public string Email
        {
            get => _email;
            set
            {
                if(value != _email)
                {
                    _email = value;
                    RaisePropertyChanged(nameof(Email));
                }
            }
        }
        public ObservableCollection<string> KeyParts { get; }

        private RelayCommand _writtenDownCommand;
        private RelayCommand _pdfSavedCommand;
        private RelayCommand _skipCommand;

        public RelayCommand WrittenDownCommand => _writtenDownCommand ?? (_writtenDownCommand = new RelayCommand(WrittenDown));
        public RelayCommand PdfSavedCommand => _pdfSavedCommand ?? (_pdfSavedCommand = new RelayCommand(PdfSaved));
        public RelayCommand SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand(Skip));

        public OnboardingBackupKitViewModel(INavigationService navigationService, IBackupKitService backupKitService, IAccountInfoService accountInfoService, IQRCodeService qRCodeService, IHivemindService hivemindService) : base(navigationService)
        {
            BackupKitService = backupKitService;
            AccountInfoService = accountInfoService;
            QRCodeService = qRCodeService;
            HivemindService = hivemindService;

            // The key and email are read only here, so a later change in the account service is
            // not reflected in KeyParts or in the generated kit.
            _deviceKey = AccountInfoService.GetNewDeviceKey();
            Email = AccountInfoService.GetCurrentAccount();

            KeyParts = new ObservableCollection<string>();
            // The loop steps through the key in KEY_CHUNK_SIZE steps. A 10-character key gives i =
            // 0 and i = 5, so KeyParts holds characters 0–4 and 5–9. Substring needs five
            // characters at every step, so the key length has to be a multiple of five.
            for (int i = 0; i < _deviceKey.Length; i += KEY_CHUNK_SIZE)
            {
                KeyParts.Add(_deviceKey.Substring(i, KEY_CHUNK_SIZE));
            }
        }

        public void GenerateBackupKit(string pdfFilePath, string qRCodePath)
        {
            var newDeviceInfo = new NewDeviceInfo(_email, _deviceKey);
            // The QR image is written first because Generate receives qRCodePath. Its JSON payload
            // is the same shape that QRChompViewModel.Chomp parses.
            QRCodeService.GenerateQRCode(JsonConvert.SerializeObject(newDeviceInfo), qRCodePath, 333, 333, 2);
            BackupKitService.Generate(_email, _deviceKey, pdfFilePath, qRCodePath);
        }

        public void StartBackupKit()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.PrepareBackupKit));
        }
        public void StartPrintKit()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.StoreBackupKit));
        }
        
        /// <summary>
        /// PrintBack and WriteBack report PrepareBackupKit again, recording a return from a
        /// sub-screen to the preparation screen.
        /// </summary>
        public void PrintBack()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.PrepareBackupKit));
        }

        public void StartWriteKit()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.WriteDownBackupKit));
        }

        public void WriteBack()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.PrepareBackupKit));
        }

        private void NavigateNextStep()
        {
            Navigate<OnboardingImportViewModel>();
        }

        private void Skip()
        {
            NavigateNextStep();
        }

        private void PdfSaved()
        {
            NavigateNextStep();
        }

        private void WrittenDown()
        {
            NavigateNextStep();
        }
    }
}
