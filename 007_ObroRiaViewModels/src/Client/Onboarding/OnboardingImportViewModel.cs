/*
 * Reuses the settings import splash screen for onboarding. All behaviour comes from
 * SettingsImportSplashViewModel; on arrival this class also reports the ImportLogins onboarding
 * stage to Hivemind.
 */
using ObroRia.ViewModels.Client.Settings.Import;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models.Hivemind;
using ObroRia.ViewModels.Resources;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Onboarding
{
    public class OnboardingImportViewModel : SettingsImportSplashViewModel
    {
        public OnboardingImportViewModel(INavigationService navigationService, IImportService importService, IHivemindService hivemindService) : base(navigationService, importService,
            hivemindService)
        {
        }

        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);

            // The report is started on the thread pool and not awaited, so it never delays
            // navigation.
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.ImportLogins)); 
        }
    }
}
