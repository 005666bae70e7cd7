/*
 * Final onboarding screen: when the view calls Loaded, it reports the OnboardingComplete stage to
 * Hivemind on a background task that is not awaited, so loading never waits for the tracking call.
 */
using ObroRia.ViewModels.Shared;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Onboarding
{
    public class OnboardingSuccessViewModel : NavigationViewModel
    {        
        private IHivemindService HivemindService { get; }

        public OnboardingSuccessViewModel(INavigationService navigationService, IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;
        }

        public void Loaded()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.OnboardingComplete));
        }
    }
}
