/*
 * Holds a login entry for the vault list, passing the username to the base as its detail text,
 * along with a favicon file path and a placeholder colour and text. The second constructor also
 * passes a header override to the base instead of letting it derive the initial from the name.
 */
namespace ObroRia.ViewModels.DisplayModels
{
    public class DisplayLoginItem : DisplayVaultItem
    {
        public string FaviconPlaceholderColour { get; set; }
        public string FaviconPlaceholderText { get; set; }
        public string FaviconFilePath { get; set; }
        /// <summary>
        /// True exactly when a path was supplied; an empty string still counts as having a favicon.
        /// </summary>
        public bool HasFavicon => FaviconFilePath != null;
        public DisplayLoginItem(string name, string username, string faviconPlaceholderColour, string faviconPlaceholderText, string faviconFilePath = null) : base(name, username)
        {
            FaviconPlaceholderColour = faviconPlaceholderColour;
            FaviconPlaceholderText = faviconPlaceholderText;
            FaviconFilePath = faviconFilePath;
        }
        public DisplayLoginItem(string name, string username, string faviconPlaceholderColour, string faviconPlaceholderText, string faviconFilePath, string headerOverride) : base(name, username, headerOverride)
        {
            FaviconPlaceholderColour = faviconPlaceholderColour;
            FaviconPlaceholderText = faviconPlaceholderText;
            FaviconFilePath = faviconFilePath;
        }
    }
}
