/*
 * Lets the user change the account email. The view binds NewEmail, checks the master password
 * through VerifyMasterPasswordCommand, which sets HasError, and then calls ChangeEmailAsync with
 * that password. A successful change navigates home; a failure shows a generic validation message.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
	public class ChangeEmailViewModel : NavigationViewModel
	{
		public ChangeEmailViewModel(INavigationService nav, IAuthenticationService authService) : base(nav)
		{
			AuthService = authService;
		}

		private string _validationSummary;
		public string ValidationSummary
		{
			get { return _validationSummary; }
			set
			{
				if (value != _validationSummary)
				{
					_validationSummary = value;
					RaisePropertyChanged();
				}
			}
		}

		private string _newEmail;
		public string NewEmail
		{
			get { return _newEmail; }
			set
			{
				if (value != _newEmail)
				{
					_newEmail = value;
					RaisePropertyChanged();
				}
			}
		}

		private bool _hasError;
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

		private bool _isLoading;
		public bool IsLoading
		{
			get { return _isLoading; }
			set
			{
				if (value != _isLoading)
				{
					_isLoading = value;
					RaisePropertyChanged();
				}
			}
		}

		private RelayCommand<DisposableString> _verifyMasterPasswordCommand;
		public RelayCommand<DisposableString> VerifyMasterPasswordCommand
		{
			get
			{
				return _verifyMasterPasswordCommand
					?? (_verifyMasterPasswordCommand = new RelayCommand<DisposableString>(VerifyMasterPassword));
			}
		}

		/// <summary>
		/// HasError mirrors only the latest verification, so a later successful check clears an
		/// earlier error.
		/// </summary>
		private void VerifyMasterPassword(DisposableString password)
		{
			var verified = AuthService.VerifyPassword(password);
			HasError = !verified.IsSuccess;
		}

		private RelayCommand _cancelCommand;
		public RelayCommand CancelCommand
		{
			get
			{
				return _cancelCommand
						  ?? (_cancelCommand = new RelayCommand(() => { Navigate<HomePageViewModel>(); }));
			}
		}

		private IAuthenticationService AuthService { get; set; }

		public async Task<Result> ChangeEmailAsync(DisposableString password)
		{
			// Acts as a re-entrancy guard: a second call while a request is pending returns a
			// failure without contacting the service.
			if (IsLoading)
			{
				return Result.Failure(ErrorType.Unknown);
			}

			IsLoading = true;

			// Sends the backing field, which holds the same value as NewEmail.
			var result = await AuthService.ChangeEmailAsync(password, _newEmail);

			if (result.IsSuccess)
			{
				Navigate<HomePageViewModel>();
			}
			else
			{
				ValidationSummary = ErrorStrings.Generic;
			}

			// Cleared after both outcomes, so the page accepts another attempt after a failure.
			IsLoading = false;
			return result;
		}
	}
}
