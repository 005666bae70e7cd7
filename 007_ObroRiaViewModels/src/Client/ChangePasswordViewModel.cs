/*
 * Sets a new master password. OnNavigatedTo receives the old password from the confirmation page
 * and must run before ChangePasswordAsync or CancelCommand, both of which use it. The view calls
 * GetPasswordStrength as the user types, which caches the score. ChangePasswordAsync checks that
 * both entries match and that no request is pending, then submits the change. On success it
 * disposes the old password, opens the success page and may schedule an achievement unlock.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
	public class ChangePasswordViewModel : NavigationViewModel
	{
		/// <summary>
		/// Holds the old password from navigation; it is disposed after a successful change or on
		/// cancel.
		/// </summary>
		private DisposableString CurrentPassword;

		private int _passwordStrength;
		private string _validationSummary;
		private bool _isLoading;

		private IAuthenticationService AuthService { get; set; }

		private IPasswordService PasswordService { get; set; }

		private IAchievementService AchievementService { get; set; }

		public int PasswordStrength
		{
			get { return _passwordStrength; }
			set
			{
				if (value != _passwordStrength)
				{
					_passwordStrength = value;
					RaisePropertyChanged();
				}
			}
		}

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

		private RelayCommand _cancelCommand;
		public RelayCommand CancelCommand
		{
			get
			{
				return _cancelCommand
						  ?? (_cancelCommand = new RelayCommand(() =>
						  {
							  CurrentPassword.Dispose();
							  Navigate<HomePageViewModel>();
						  }));
			}
		}

		public ChangePasswordViewModel(
			INavigationService nav, 
			IAuthenticationService authService, 
			IPasswordService passwordService,
			IAchievementService achievementService) : base(nav)
		{
			AuthService = authService;
			PasswordService = passwordService;
			AchievementService = achievementService;
		}

		protected override void OnNavigatedTo(object param)
		{
			// A type pattern does not match null, so a null or non-password parameter leaves an
			// empty DisposableString instead.
			switch (param)
			{
				case DisposableString password:
					CurrentPassword = password;
					break;
				default:
					CurrentPassword = new DisposableString();
					break;
			}
		}

		public void ClearValidationSummary()
		{
			ValidationSummary = "";
		}

		public int GetPasswordStrength(DisposableString password)
		{
			// The cached value is what ChangePasswordAsync later reads; if this was never called,
			// that value is 0.
			PasswordStrength = PasswordService.GetPasswordStrength(password);
			return PasswordStrength;
		}

		public async Task<Result> ChangePasswordAsync(DisposableString password, DisposableString confirmPassword)
		{
			// The mismatch check comes before the loading guard, so a mismatch always updates
			// ValidationSummary, even while a request is pending.
			if (password != confirmPassword)
			{
				// Passwords dont match
				ValidationSummary = ErrorStrings.PasswordsDontMatch;
				return Result.Failure(ErrorType.Unknown);
			}

			if (IsLoading)
			{
				return Result.Failure(ErrorType.Unknown);
			}

			IsLoading = true;

			var result = await AuthService.ChangePasswordAsync(CurrentPassword, password);
			if (result.IsSuccess)
			{
				// Get strength cached before disposing of password
				var strength = PasswordStrength;
				// Clean up stored password
				CurrentPassword.Dispose();

				// Show success
				Navigate<ChangePasswordSuccessViewModel>();

				// Uses the strength last computed by GetPasswordStrength: 60 schedules the unlock
				// and 59 does not.
				if (strength >= 60)
				{
					// If it's a strong password then we can unlock the achievement behind the success page
					// We have some code to allow multiple achievements to be displayed in the banner and
					// use the returned result. Give the banner some time to settle and then try and unlock
					Task.Delay(500)
						.ContinueWith(
							async t =>
								await AchievementService.UnlockAchievementAsync(AchievementId.StrongMasterPassword));
				}
			}
			else
			{
				ValidationSummary = ErrorStrings.Generic;
			}

			// Reset after both outcomes so a failed change can be retried.
			IsLoading = false;
			return result;
		}
	}
}
