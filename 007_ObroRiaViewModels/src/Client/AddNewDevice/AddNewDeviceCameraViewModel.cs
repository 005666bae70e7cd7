/*
 * Builds the data for pairing a new device by camera. When the view runs OnLoadCommand, the
 * current account's email and new-device key are read from IAccountInfoService. They are wrapped
 * in NewDeviceInfo and serialized to JSON in NewDeviceKeyJson, which the view binds to.
 * BackCommand only returns to the previous screen.
 */
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using ObroRia.ViewModels.Shared;
using ObroRia.Models.Passwords;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Resources;

namespace ObroRia.ViewModels.Client.AddNewDevice
{
    public class AddNewDeviceCameraViewModel : NavigationViewModel
    {
        private RelayCommand _onLoadCommand;
        private RelayCommand _backCommand;
        private string _newDeviceKeyJson;

        private IAccountInfoService AccountInfoService { get; }

        public RelayCommand OnLoadCommand => _onLoadCommand ?? (_onLoadCommand = new RelayCommand(ExecuteOnLoadCommand));
        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(NavigateBack));

        /// <summary>
        /// Only this class sets the JSON. The change check avoids a redundant PropertyChanged when
        /// the load command runs again with the same account and key.
        /// </summary>
        public string NewDeviceKeyJson
        {
            get => _newDeviceKeyJson;
            private set
            {
                if(value != _newDeviceKeyJson)
                {
                    _newDeviceKeyJson = value;
                    RaisePropertyChanged(nameof(NewDeviceKeyJson));
                }
            }
        }

	    public string HelpLink => "https://help.product.example";

        public AddNewDeviceCameraViewModel(INavigationService navigationService, IAccountInfoService accountInfo) : base(navigationService)
        {
            AccountInfoService = accountInfo;
        }

        private void ExecuteOnLoadCommand()
        {
            var email = AccountInfoService.GetCurrentAccount();
            var deviceKey = AccountInfoService.GetNewDeviceKey();

            // If either value is null or empty, the property keeps its previous value, which is
            // null before the first successful load. The view then shows nothing new rather than a
            // half-filled payload.
            if(string.IsNullOrEmpty(email) || string.IsNullOrEmpty(deviceKey))
            {
                return;
            }

            var newDeviceInfo = new NewDeviceInfo(email, deviceKey);

            // QRChompViewModel.Chomp deserializes this same NewDeviceInfo shape, so both sides
            // depend on the same JSON form.
            NewDeviceKeyJson = JsonConvert.SerializeObject(newDeviceInfo);
        }
    }
}
