/*
 * Lets the user finish an onboarding step either by continuing once a websocket connection is
 * reported or by skipping. A WebsocketConnectedMessage from the default messenger sets ChromeAdded
 * on the main thread, which enables ContinueCommand and broadcasts ShowThickClientMessage.
 * Continue and Skip both report the AddExtensions stage with StartTime and the current UTC time,
 * then navigate to OnboardingSuccessViewModel. If StartTime is never set, it reports DateTime's
 * default value.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Views;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json.Linq;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.Models.Hivemind;
using ObroRia.Common;

namespace ObroRia.ViewModels.Client.Onboarding
{
    public class OnboardingExtensionViewModel : Shared.NavigationViewModel
    {
        private bool _chromeAdded;
        private DateTime _startTime;
        private RelayCommand _continueCommand;
        private RelayCommand _skipCommand;

        public string ChromeExtensionUrl { get { return "https://chrome.google.com/webstore/detail/obroria/ehpbfbahieociaeckccnklpdcmfaeegd"; } }
        private IHivemindService HivemindService { get; set; }

        public bool ChromeAdded
        {
            get { return _chromeAdded; }
            set
            {
                // Repeated connection messages leave the value unchanged, so they raise no further
                // notifications.
                if (value != _chromeAdded)
                {
                    _chromeAdded = value;
                    RaisePropertyChanged("ChromeAdded");
                    // Makes bound controls re-query ContinueCanExecute, so Continue becomes
                    // enabled once the flag turns true.
                    ContinueCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { _startTime = value; }
        }

        public RelayCommand ContinueCommand
        {
            get
            {
                // Created once and cached, so the CanExecuteChanged raised in the ChromeAdded
                // setter reaches the instance that bindings hold.
                return _continueCommand ?? (_continueCommand = new RelayCommand(
                    () => Continue(), () => ContinueCanExecute()));
            }
        }

        public RelayCommand SkipCommand
        {
            get
            {
                return _skipCommand ?? (_skipCommand = new RelayCommand(
                    () => Skip()));
            }
        }

        public OnboardingExtensionViewModel(
            INavigationService navigationService,
            IHivemindService hivemindService) : base(navigationService)
        {
            HivemindService = hivemindService;

            Messenger.Default.Register<WebsocketConnectedMessage>(this, m => HandleWebsocketConnectedMessage(m));
        }

        public void SendHivemindEvent(DateTime endTime, string stage, string status)
        {
            HivemindService.FinishOnboardingStage(StartTime, endTime, stage, status);
        }

        private void HandleWebsocketConnectedMessage(WebsocketConnectedMessage m)
        {
            // Setting ChromeAdded raises UI-bound notifications, so the handler runs on the main
            // thread.
            RunOnMainThread(() => 
            {

				ChromeAdded = true;
                Messenger.Default.Send(new ShowThickClientMessage());
            });    
        }

        private void Continue()
        {
            SendHivemindEvent(DateTime.UtcNow, OnboardingStage.AddExtensions, Status.Success);
            Navigate<OnboardingSuccessViewModel>();
        }

        private bool ContinueCanExecute()
        {
			return ChromeAdded;
        }

        private void Skip()
        {
            // Skip has no can-execute guard, so it works whether or not a connection arrived. It
            // differs from Continue only in the status it reports.
            SendHivemindEvent(DateTime.UtcNow, OnboardingStage.AddExtensions, Status.Skipped);
            Navigate<OnboardingSuccessViewModel>();
        }
    }
}
