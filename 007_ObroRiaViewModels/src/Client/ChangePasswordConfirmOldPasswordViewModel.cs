/*
 * Asks for the old password before a password change. A correct password opens the change page
 * with the password as the navigation parameter; a wrong one sets HasError, and the view shows the
 * fixed ValidationSummary text.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
	public class ChangePasswordConfirmOldPasswordViewModel : NavigationViewModel
	{
		private bool _hasError;

		private IAuthenticationService AuthService { get; set; }

		public bool HasError
		{
			get { return _hasError; }
			set
			{
				if (value != _hasError)
				{
					_hasError = value;
					RaisePropertyChanged();
				}
			}
		}

		public string ValidationSummary
		{
			get { return Strings.OopsPleaseTryAgain; }
		}

		private RelayCommand _cancelCommand;
		public RelayCommand CancelCommand
		{
			get
			{
				return _cancelCommand
						  ?? (_cancelCommand = new RelayCommand(() => { NavigateBack(); }));
			}
		}

		public ChangePasswordConfirmOldPasswordViewModel(INavigationService nav, IAuthenticationService authService) : base(nav)
		{
			AuthService = authService;
		}

		/// <summary>
		/// The bool result lets the view react as well, for example by clearing its input on
		/// failure.
		/// </summary>
		public bool ConfirmPassword(DisposableString password)
		{
			var test = AuthService.VerifyPassword(password);
			if (test.IsSuccess)
			{
				// ChangePasswordViewModel.OnNavigatedTo stores this value as its current password
				// and disposes it after a successful change or on cancel.
				Navigate<ChangePasswordViewModel>(password.Copy());
			}
			else
			{
				HasError = true;
			}

			return test.IsSuccess;
		}
	}
}
