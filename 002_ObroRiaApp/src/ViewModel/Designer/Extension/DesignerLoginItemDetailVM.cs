/*
 * Every property is an expression-bodied constant, so none can change at run time.
 */
namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerLoginItemDetailVM
    {
        public string Name => "Adobe ID";
        public string Website => "http://www.adobe.com";
        public string Username => "jordan.lee@mail.example";
        public string PasswordPlaceholder => "passwordplaceholder";
        public bool HasFavicon => false;
        public string FaviconPlaceholderColour => "#70DE2C";
        /// <summary>
        /// Takes the first character of the constant Name. A null or empty Name would make
        /// Substring throw.
        /// </summary>
        public string FaviconPlaceholderText => Name.Substring(0, 1);
        public string Notes => "Some notes are supposed to be here.";
        public bool IsNotesAvailable => true;
    }
}
