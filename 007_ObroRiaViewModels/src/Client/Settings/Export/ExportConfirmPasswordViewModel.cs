/*
 * Password check in front of data export. The view passes the typed password as a DisposableString
 * to ConfirmPassword, which verifies it with IAuthenticationService. On success it opens
 * ExportViewModel; on failure it sets HasError so the fixed ValidationSummary text is shown.
 */
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Settings;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Settings.Export
{
    public class ExportConfirmPasswordViewModel : NavigationViewModel
    {
        private bool _hasError;

        private IAuthenticationService AuthService { get; }

        public bool HasError
        {
            get => _hasError;
            set
            {
                if (value != _hasError)
                {
                    _hasError = value;
                    RaisePropertyChanged(nameof(HasError));
                }
            }
        }

        public string ValidationSummary => Strings.OopsPleaseTryAgain;

        public ExportConfirmPasswordViewModel(INavigationService navigationService, IAuthenticationService authService) : base(navigationService)
        {
            AuthService = authService;
        }

        /// <summary>
        /// Returns the same success flag it acted on, so the view can react without verifying the
        /// password again.
        /// </summary>
        public bool ConfirmPassword(DisposableString password)
        {
            var result = AuthService.VerifyPassword(password);
            if(result.IsSuccess)
            {
                Navigate<ExportViewModel>();
            } 
            else
            {
                HasError = true;
            }
            return result.IsSuccess;

        }
    }
}
