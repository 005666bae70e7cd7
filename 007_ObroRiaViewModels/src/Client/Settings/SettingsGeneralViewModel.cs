/*
 * Backs the general settings page. Three boolean switches read and write straight through to the
 * settings service without keeping a local copy, and two commands expose CSV import and adding a
 * device. While loaded, it listens for the service's SettingChanged event and re-raises the
 * matching property, so a change made elsewhere refreshes the bound switch. ExecuteUnloadCommand
 * detaches that handler again.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using System.Threading.Tasks;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Settings
{
    public class SettingsGeneralViewModel : NavigationViewModel
    {
        private RelayCommand<string> _importCsvCommand;
        private RelayCommand _addNewDeviceCommand;

        private IImportService ImportService { get; }
        private ISettingsService SettingsService { get; }

        public string ChromeExtension { get => "https://chrome.google.com/webstore/detail/obroria/ehpbfbahieociaeckccnklpdcmfaeegd"; }

        public SettingsGeneralViewModel(
            INavigationService navigationService,
            IImportService importService,
            ISettingsService settingsService)
            : base(navigationService)
        {
            ImportService = importService;
            SettingsService = settingsService;
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            SettingsService.SettingChanged += SettingsServiceOnSettingChanged;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            SettingsService.SettingChanged -= SettingsServiceOnSettingChanged;
        }

        private void SettingsServiceOnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            // Matches the event's property name against the service's property names and ignores
            // any other setting; Equals is called on PropertyName, so the event must carry a
            // non-null name.
            if (args.PropertyName.Equals(nameof(SettingsService.LaunchAtStartup)))
                RaisePropertyChanged(() => LaunchAtStartup);
            else if (args.PropertyName.Equals(nameof(SettingsService.SecurityNotificationsEnabled)))
                RaisePropertyChanged(() => SecurityNotificationsEnabled);
            else if (args.PropertyName.Equals(nameof(SettingsService.AppUpdateNotificationsEnabled)))
                RaisePropertyChanged(() => AppUpdateNotificationsEnabled);
        }

        public bool LaunchAtStartup
        {
            get => SettingsService.LaunchAtStartup;
            // An unchanged value returns early, so nothing is written and no notification is
            // raised; a real change is written to the service first and then announced.
            set
            {
                if (value == SettingsService.LaunchAtStartup)
                    return;
                SettingsService.LaunchAtStartup = value;
                RaisePropertyChanged();
            }
        }

        public bool SecurityNotificationsEnabled
        {
            get => SettingsService.SecurityNotificationsEnabled;
            set
            {
                if (value == SettingsService.SecurityNotificationsEnabled)
                    return;
                SettingsService.SecurityNotificationsEnabled = value;
                RaisePropertyChanged();
            }
        }

        public bool AppUpdateNotificationsEnabled
        {
            get => SettingsService.AppUpdateNotificationsEnabled;
            set
            {
                if (value == SettingsService.AppUpdateNotificationsEnabled)
                    return;
                SettingsService.AppUpdateNotificationsEnabled = value;
                RaisePropertyChanged();
            }
        }

        public RelayCommand<string> ImportCsvCommand =>
            _importCsvCommand ?? (_importCsvCommand = new RelayCommand<string>(async path => { await ImportCsv(path); },
                false));

        /// <summary>
        /// Sends the same AddNewDeviceMessage type as the account settings page, but on this view
        /// model's messenger instance.
        /// </summary>
        public RelayCommand AddNewDeviceCommand =>
            _addNewDeviceCommand ?? (_addNewDeviceCommand =
                new RelayCommand(() => MessengerInstance.Send(new Messages.AddNewDeviceMessage()), false));

        private async Task ImportCsv(string filepath)
        {
        }

        private void UpdateImportProgress(ImportProgressChangedEventArgs e)
        {
        }

        private void ImportService_ImportProgressChanged(object sender, ImportProgressChangedEventArgs e)
        {
            // Whatever thread raises the event, UpdateImportProgress runs through RunOnMainThread.
            RunOnMainThread(() => UpdateImportProgress(e));
        }
    }
}
