/*
 * Holds an active flag and fixed asset paths for a trial-ended overlay. It also asks the API
 * client for an upgrade link and falls back to a fixed account page address when the request does
 * not succeed.
 */
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using ObroRia.Common;
using ObroRia.Services.Interfaces;

namespace ObroRia.ViewModels.Shared
{
    public class OverlayViewModel : ObroRiaViewModel
    {
        private bool _isActive = false;


        /// <summary>
        /// Set by the constructor; GetUpgradeLink is its only use here.
        /// </summary>
        protected IApiClientService ApiClientService { get; set; }


        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string TrialEndedVideoPath => "Assets/Animations/TrialExpired.mp4";

        public string TrialEndedAudioPath => "Assets/Sounds/remem-trial-expired.mp3";

        public OverlayViewModel(IApiClientService apiClientService)
        {
            this.ApiClientService = apiClientService;
        }

        /// <summary>
        /// Awaits the API call; a successful result returns its value as it is, and any other
        /// result returns the hard-coded address.
        /// </summary>
        public async Task<string> GetUpgradeLink()
        {
            var result = await this.ApiClientService.GetUpgradeLinkAsync();

            if (result.IsSuccess)
            {
                return result.Value;
            }

            return "https://www.vault.example/account/";
        }
    }
}
