/*
 * Configures the shared update banner for the extension window by setting its Type in the
 * constructor, and passes the auto update service on to the base unchanged.
 */
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Extension
{
    public class UpdateBannerViewModel : UpdateBannerViewModelBase
    {
        public UpdateBannerViewModel(IAutoUpdateService autoUpdateService)
            : base(autoUpdateService)
        {
            Type = WindowType.Extension;
        }
    }
}
