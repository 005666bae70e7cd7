using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Client.AddNewDevice;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The add-new-device window; it starts on the landing page.
    /// </summary>
    public class AddNewDeviceWindowViewModel : NavigationWindowViewModelBase
    {
        public AddNewDeviceWindowViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            Navigate<AddNewDeviceLandingViewModel>();
        }
    }
}
