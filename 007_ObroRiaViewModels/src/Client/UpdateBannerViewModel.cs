/*
 * Update banner for the client window: reuses the shared update-banner behaviour and only sets its
 * window type to ClientWindow.
 */
using ObroRia.Models.Client;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    public class UpdateBannerViewModel : UpdateBannerViewModelBase
    {
        public UpdateBannerViewModel(IAutoUpdateService autoUpdateService) : base(autoUpdateService)
        {
            Type = WindowType.ClientWindow;
        }
    }
}
