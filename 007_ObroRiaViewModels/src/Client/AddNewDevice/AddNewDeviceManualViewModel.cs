using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace ObroRia.ViewModels.Client.AddNewDevice
{
    /// <summary>
    /// ViewModel for the screen gives manual instructions for setting up new device
    /// </summary>
    public class AddNewDeviceManualViewModel : NavigationViewModel
    {
        /// <summary>
        /// Group length used to split NewDeviceKey for display, e.g. a 10-character key becomes two
        /// groups of five.
        /// </summary>
        private const int KEY_CHUNK_SIZE = 5;

        private string _email;
        private string _newDeviceKey;
        private RelayCommand _onLoadCommand;
        private RelayCommand _backCommand;

        /// <summary>
        /// Instance of account info service
        /// </summary>
        private IAccountInfoService AccountInfoService { get; }

        /// <summary>
        /// Account email, to be shown in the manual
        /// </summary>
        public string Email
        {
            get => _email;
            private set
            {
                if (value != _email)
                {
                    _email = value;
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Special key, that needs to be used for pairing, that should also be shown in the manual
        /// </summary>
        public string NewDeviceKey
        {
            get => _newDeviceKey;
            private set
            {
                if (value != _newDeviceKey)
                {
                    _newDeviceKey = value;
                    RaisePropertyChanged();
                }
            }
        }
        /// <summary>
        /// Link to the site that could give some more help to the user
        /// </summary>
        public string HelpLink => "https://help.vault.example";
        /// <summary>
        /// Parts of the NewDeviceKey, split up into chunks fo 5 symbols
        /// </summary>
        public ObservableCollection<string> KeyParts { get; }

        /// <summary>
        /// Command that is fired when the view model is loaded by the view
        /// </summary>
        public RelayCommand OnLoadCommand => _onLoadCommand ?? (_onLoadCommand = new RelayCommand(ExecuteOnLoadCommand));

        /// <summary>
        /// Command that is fired when the Back button is pressed. Navigates to the previous view.
        /// </summary>
        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(NavigateBack));

        /// <summary>
        /// Constructor of the view model. Gets instance of INavigationService from ViewModelLocator.
        /// </summary>
        /// <param name="navigationService">Instance of MVVMLight navigation service.</param>
        /// <param name="accountInfo">Account info service instance</param>
        public AddNewDeviceManualViewModel(INavigationService navigationService, IAccountInfoService accountInfo) : base(navigationService)
        {
            // KeyParts is created once here and filled on load, so the view binds to a single
            // collection instance.
            AccountInfoService = accountInfo;
            KeyParts = new ObservableCollection<string>();
        }

        /// <summary>
        /// Runs on every load and refills KeyParts from the current key.
        /// </summary>
        private void ExecuteOnLoadCommand()
        {
            Email = AccountInfoService.GetCurrentAccount();
            NewDeviceKey = AccountInfoService.GetNewDeviceKey();
            KeyParts.Clear();
            // With a null or empty key, KeyParts stays empty and the view shows no groups.
            if (!String.IsNullOrEmpty(NewDeviceKey))
            {
                // The last group holds any remainder, so a 23-character key yields four
                // groups of five and one group of three.
                for (var i = 0; i < NewDeviceKey.Length; i += KEY_CHUNK_SIZE)
                {
                    KeyParts.Add(NewDeviceKey.Substring(i, Math.Min(KEY_CHUNK_SIZE, NewDeviceKey.Length - i)));
                }
            }
        }
    }
}
