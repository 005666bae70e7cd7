/*
 * Base constructors run first: they fill Items with two entries and clear _noResultsFound. This
 * constructor then puts in an empty list and sets the flag, so NoResultsFound returns true.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerNoSearchResultsVM : DesignerSearchResultsVM
    {
        public DesignerNoSearchResultsVM()
        {
            Items = new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>();                                                                
            _noResultsFound = true;
        }
    }
}
