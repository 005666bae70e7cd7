/*
 * Adds a NoResultsFound flag, false by default, to the extension item list. Subclasses set it
 * through the protected field.
 */
namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerSearchResultsVM : DesignerVaultItemListVM
    {
        protected bool _noResultsFound;
        public bool NoResultsFound => _noResultsFound;

        public DesignerSearchResultsVM()
        {
            _noResultsFound = false;
        }
    }
}
