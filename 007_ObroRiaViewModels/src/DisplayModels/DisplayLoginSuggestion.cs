/*
 * Holds a suggested login for display, passing the website to the base as its detail text.
 */
namespace ObroRia.ViewModels.DisplayModels
{
    public class DisplayLoginSuggestion : DisplayVaultItem
    {
        public string FaviconFilePath { get; set; } // icon for login
        public DisplayLoginSuggestion(string name, string faviconFilePath, string website) : base(name, website)
        {
            FaviconFilePath = faviconFilePath;
        }
    }
}
