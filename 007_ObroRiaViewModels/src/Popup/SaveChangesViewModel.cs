using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Popup
{
    /// <summary>
    /// Asks whether to save the changes to an item, shown with its name and icon, or with the
    /// default icon of its type for an item not saved yet.
    /// </summary>
    public class SaveChangesViewModel : FaviconViewModelBase
    {
        /// <summary>
        /// For XAML; the icon of a saved item needs the favicon service of the other constructor.
        /// </summary>
        public SaveChangesViewModel() : this(null)
        {
        }

        public SaveChangesViewModel(IFaviconService faviconService) : base(faviconService)
        {
        }
    }
}
