using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Client.Settings.Export;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The export window; it starts by asking for the master password.
    /// </summary>
    public class ExportWindowViewModel : NavigationWindowViewModelBase
    {
        public ExportWindowViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            Navigate<ExportConfirmPasswordViewModel>();
        }
    }
}
