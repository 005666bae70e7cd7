/*
 * Holds one update-login entry, with IsSelectable true but nothing selected.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ObroRia.ViewModels.DisplayModels;

namespace ObroRia.App.ViewModel.Designer.Extension
{
    internal class DesignerUpdateLoginVM
    {
        public ObservableCollection<DisplayUpdateLoginItem> DisplayItems { get; }
        public bool IsItemSelected => false;
        public bool IsSelectable => true;

        public DesignerUpdateLoginVM()
        {
            // The entry's timestamp is DateTime.Now, taken when the constructor runs, so each new
            // instance gets a new value.
            DisplayItems = new ObservableCollection<DisplayUpdateLoginItem>
            {
                new DisplayUpdateLoginItem("Tallbridge",DateTime.Now,"https://tallbridge.example","pat@tallbridge.example","My primary tallbridge account that is linked to the team plan.","#35D13E","T")
            };
        }
    }
}
