using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Popup
{
    /// <summary>
    /// Asks to confirm the permanent delete of one item, shown with its name and icon.
    /// </summary>
    public class ConfirmDeleteViewModel : FaviconViewModelBase
    {
        public ConfirmDeleteViewModel(IFaviconService faviconService) : base(faviconService)
        {
        }
    }
}
