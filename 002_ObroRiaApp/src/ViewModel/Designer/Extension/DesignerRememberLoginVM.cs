/*
 * Builds one LoginItem from hand-made metadata and copies the name from that metadata into Name.
 */
using ObroRia.Models.VaultItems.LoginItem;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerRememberLoginVM
    {
        public ObroRia.Models.VaultItems.LoginItem.LoginItem LoginItem { get; set; }
        public string Name { get; set; }

        public string FaviconPlaceholderColour => "#FF9800";
        public string FaviconPlaceholderText => Name.Substring(0, 1);

        public DesignerRememberLoginVM()
        {
            // The three unnamed nulls fill the positional parameters between order and
            // description.
            LoginItemMetadata loginItemMetadata = new LoginItemMetadata(url: "www.duolingo.com", launchUrl: "https://duolingo.com/login", passwordAppLink: null, login: "info@mailbox.example", faceIdEnabled: false, lastModifiedOnDevice: false, fromBackup: false, domain: null, order: null, name: "Duolingo", null, null, null, description: "Language learning website", firstPartyAutofillEnabled: false);
            LoginItem = new ObroRia.Models.VaultItems.LoginItem.LoginItem(itemId: null, revision: null, identifierForVendor: null, parentId: null, blob: null, metadata:loginItemMetadata, content: null);
            // Name is read back through LoginItem.Metadata, so this line must come after LoginItem
            // is assigned. FaviconPlaceholderText then needs Name to be non-empty.
            this.Name = this.LoginItem.Metadata.Name;
        }
    }
}
