/*
 * Drives a promotional sale banner. LoadBanner asks the banner service whether to show it, records
 * a Shown interaction and raises IsActive, while CloseBanner and ClickBanner record what the user
 * did. IsActive is the only state the view binds to, and only this class can change it.
 * GetUpgradeLinkAsync fetches the link behind the banner and reports a failure through the
 * messenger instead of throwing.
 */
using System;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    public class PromoBannerViewModel : ObroRiaViewModel
    {
        private IBannerService BannerService { get; }
        private IApiClientService ApiClientService { get; }

        public bool IsActive
        {
            get { return _isActive; }

            private set
            {
                if (value != _isActive)
                {
                    _isActive = value;
                    RaisePropertyChanged();
                }
            }
        }

        public PromoBannerViewModel(IBannerService bannerService, IApiClientService apiClientService)
        {
            BannerService = bannerService;
            ApiClientService = apiClientService;
        }

        /// <summary>
        /// When the service declines, IsActive is left as it was rather than set to false, and
        /// Shown is tracked only when the banner is about to appear.
        /// </summary>
        public void LoadBanner()
        {
            bool shouldShowBanner = BannerService.ShouldShowSaleBanner();

            if (!shouldShowBanner)
            {
                return;
            }

            TrackBannerShown();

            IsActive = shouldShowBanner;
        }

        /// <summary>
        /// Returns null on failure after posting an error banner message, so callers must check for
        /// null before opening the link.
        /// </summary>
        public async Task<string> GetUpgradeLinkAsync()
        {
            Result<string> result = await ApiClientService.GetUpgradeLinkAsync("RBHOLIDAY18");

            if (result.IsSuccess)
            {
                return result.Value;
            }

            MessengerInstance.Send(new Messages.ShowErrorBannerMessage(Resources.ErrorStrings.GenericConnection));

            return null;
        }

        public void CloseBanner()
        {
            BannerService.TrackSaleBannerInteraction(BannerInteractionType.Closed);

            IsActive = false;
        }

        public void ClickBanner()
        {
            BannerService.TrackSaleBannerInteraction(BannerInteractionType.Clicked);
        }

        public void TrackBannerShown()
        {
            BannerService.TrackSaleBannerInteraction(BannerInteractionType.Shown);
        }

        bool _isActive;
    }
}
