/*
 * Base for view models that move between pages through an MVVM Light navigation service, using the
 * full type name of the target view model as the page key.
 */
using GalaSoft.MvvmLight.Views;

namespace ObroRia.ViewModels.Shared
{
	public abstract class NavigationViewModel : ObroRiaViewModel
	{
		protected INavigationService NavigationService { get; private set; }

		public NavigationViewModel(INavigationService navigationService)
		{
			NavigationService = navigationService;
		}

		/// <summary>
		/// Navigates first, then runs this view model's OnNavigatedFrom hook.
		/// </summary>
		protected void Navigate<T>(object parameter = null)
		{
			NavigationService.NavigateTo(typeof(T).FullName, parameter);

			OnNavigatedFrom();
		}

        protected void NavigateBack()
        {
            NavigationService.GoBack();

            OnNavigatedFrom();
        }

		/// <summary>
		/// Replaces the stored navigation service with the one passed in before the overridable
		/// hook runs.
		/// </summary>
		public void OnNavigatedTo(INavigationService navigationService, object param)
		{
			NavigationService = navigationService;

			OnNavigatedTo(param);
		}

		protected virtual void OnNavigatedTo(object param)
		{
		}

		protected virtual void OnNavigatedFrom()
		{
		}
	}
}
