/*
 * Entry screen for adding a device, with two routes. AddWithCameraCommand opens
 * AddNewDeviceCameraViewModel, which serializes the key into JSON for display. AddManuallyCommand
 * opens AddNewDeviceManualViewModel. Neither command passes a navigation parameter.
 */
using GalaSoft.MvvmLight.Command;
using ObroRia.ViewModels.Shared;
using GalaSoft.MvvmLight.Views;

namespace ObroRia.ViewModels.Client.AddNewDevice
{
    public class AddNewDeviceLandingViewModel : NavigationViewModel
    {
        private RelayCommand _addWithCameraCommand;
        private RelayCommand _addManuallyCommand;

        public RelayCommand AddWithCameraCommand => _addWithCameraCommand ?? (_addWithCameraCommand = new RelayCommand(() =>
        {
            Navigate<AddNewDeviceCameraViewModel>();
        }));

        public RelayCommand AddManuallyCommand => _addManuallyCommand ?? (_addManuallyCommand = new RelayCommand(() =>
        {
            Navigate<AddNewDeviceManualViewModel>();
        }));

        public AddNewDeviceLandingViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
