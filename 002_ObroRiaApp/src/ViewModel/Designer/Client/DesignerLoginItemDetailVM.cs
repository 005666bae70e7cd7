/*
 * Gives a login item detail view fixed values: the constructor fills the settable properties and
 * the rest return constants.
 */
using System;
using ObroRia.Models.VaultItems.LoginItem;

namespace ObroRia.App.ViewModel.Designer.Client
{
    internal class DesignerLoginItemDetailVM
    {
        public string Name { get; set; }
        public string ItemType { get; set; }
        public string Website { get; set; }
        public string Login { get; set; }
        public string Notes { get; set; }
        /// <summary>
        /// IsNotesAvailable is set true together with a non-empty Notes value, so a view that shows
        /// notes based on this flag has text to display.
        /// </summary>
        public bool IsNotesAvailable { get; set; }
        public bool Trashed { get; set; }
        public bool AutofillPage { get; set; }
        public DateTime LastModified { get; set; }
        public DateTime CreatedAt { get; set; }

        public int PasswordStrength => 73;
        public bool EditMode => false;
        public bool HasFavicon => false;
        public string FaviconPlaceholderColour => "#FF9800";
        /// <summary>
        /// Takes the first character of Name, so Name must be non-null and non-empty. Substring(0,
        /// 1) throws otherwise.
        /// </summary>
        public string FaviconPlaceholderText => Name.Substring(0, 1);
        public string PasswordPlaceholder => "fakepassword";

        public DesignerLoginItemDetailVM()
        {
            Name = "Duolingo";
            ItemType = "Login";
            Website = "https://duolingo.com";
            Login = "demo.user@company.example";
            Notes = "This account uses two factor authentication, the authenticator app is on my phone.";
            IsNotesAvailable = true;
            Trashed = false;
            AutofillPage = true;
            LastModified = new DateTime(2016,3,29,16,45,0);
            CreatedAt = new DateTime(2016, 3, 2, 12, 2, 0);
        }
    }
}
