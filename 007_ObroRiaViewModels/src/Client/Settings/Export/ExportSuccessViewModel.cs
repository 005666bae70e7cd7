/*
 * Confirmation screen reached after a successful export; it only passes the navigation service to
 * its base class.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Settings;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Settings.Export
{
    public class ExportSuccessViewModel : NavigationViewModel
    {
        public ExportSuccessViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
