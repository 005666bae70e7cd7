/*
 * Confirmation page shown after a successful password change; its Done command returns the user to
 * the home page.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
	public class ChangePasswordSuccessViewModel : NavigationViewModel
	{
		private RelayCommand _doneCommand;
		public RelayCommand DoneCommand
		{
			get
			{
				return _doneCommand ?? (_doneCommand = new RelayCommand(ExecuteDoneCommand));
			}
		}

		public ChangePasswordSuccessViewModel(INavigationService navigationService)
			: base(navigationService)
		{
		}

		private void ExecuteDoneCommand()
		{
			Navigate<HomePageViewModel>();
		}
	}
}
