/*
 * Onboarding step that waits for a browser extension to connect. The constructor subscribes to
 * WebsocketConnectedMessage on the default Messenger, and each message sets FirefoxAdded or
 * ChromeAdded. Those setters re-query ContinueCommand, so it becomes enabled once either flag is
 * true. Continue and Skip both lead to OnboardingSuccessViewModel; they differ only in whether the
 * command can be used. Loaded reports the AddExtensions stage without waiting for it.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Models.Hivemind;
using ObroRia.Services.Interfaces;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Onboarding
{
    public class AddExtensionViewModel : NavigationViewModel
    {
        public string ChromeExtensionUrl => "https://chrome.google.com/webstore/detail/obroria/ehpbfbahieociaeckccnklpdcmfaeegd";
        public string FirefoxExtensionUrl => "https://addons.mozilla.org/en-US/firefox/addon/obroria-app/";

		private bool _chromeAdded;
        private bool _firefoxAdded;
        private RelayCommand _continueCommand;
	    private RelayCommand _skipCommand;

        private static string Firefox => "firefox";
        private static string Chrome => "chrome";
        
        private IHivemindService HivemindService { get; set; }

	    /// <summary>
	    /// Setting this raises CanExecuteChanged on ContinueCommand, which tells the view the
	    /// button may now be enabled. Reading ContinueCommand here also creates the command if it
	    /// does not exist yet.
	    /// </summary>
	    public bool ChromeAdded
	    {
			get => _chromeAdded;
		    set
		    {
			    if (value != _chromeAdded)
			    {
				    _chromeAdded = value;
				    RaisePropertyChanged(nameof(ChromeAdded));
				    ContinueCommand.RaiseCanExecuteChanged();
				}
		    }
	    }

        public bool FirefoxAdded
		{
			get => _firefoxAdded;
        	set
	        {
		        if (value != _firefoxAdded)
		        {
			        _firefoxAdded = value;
			        RaisePropertyChanged(nameof(FirefoxAdded));
			        ContinueCommand.RaiseCanExecuteChanged();
				}
	        }
        }

        public RelayCommand ContinueCommand => _continueCommand ?? (_continueCommand = new RelayCommand(Continue, ContinueCanExecute));
	    public RelayCommand SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand(Skip));

        public AddExtensionViewModel(INavigationService navigationService, IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;
            // Subscribing in the constructor means connection messages that arrive before the view
            // calls Loaded still update the flags.
            Messenger.Default.Register<WebsocketConnectedMessage>(this, HandleWebsocketConnectedMessage);
        }

        public void Loaded()
        {
            Task.Run(async () => await HivemindService.TrackStageViewedAsync(OnboardingStage.AddExtensions)); 
        }

        private void HandleWebsocketConnectedMessage(WebsocketConnectedMessage m)
        {
            // The flag changes are routed through RunOnMainThread, so the PropertyChanged and
            // CanExecuteChanged they raise run where the base class runs UI work.
            RunOnMainThread(() =>
            {
                // Matching is case-sensitive on the lowercase firefox constant. Any browser string
                // without it counts as Chrome.
                if(m.Browser.Contains(Firefox))
                {
                    FirefoxAdded = true;
                    return;
                }
                
                ChromeAdded = true;
            });
        }

        private void Continue()
        {
            Navigate<OnboardingSuccessViewModel>();
        }
        
        private bool ContinueCanExecute()
        {
            return ChromeAdded || FirefoxAdded;
        }

        private void Skip()
        {
            Navigate<OnboardingSuccessViewModel>();
        }
    }
}
