using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Onboarding
{
    /// <summary>
    /// The onboarding window; it starts on the landing page.
    /// </summary>
    public class OnboardingWindowViewModel : NavigationWindowViewModelBase
    {
        public OnboardingWindowViewModel(INavigationService navigationService) : base(navigationService)
        {
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            Navigate<LandingPageViewModel>();
        }
    }
}
