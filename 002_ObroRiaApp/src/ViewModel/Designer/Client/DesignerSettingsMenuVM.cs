/*
 * Holds two settings menu entries in a plain List. SelectedIndex is fixed at 0, so the first
 * entry, General, is selected.
 */
using System.Collections.Generic;
using ObroRia.Models;

namespace ObroRia.App.ViewModel.Designer.Client
{
    internal class DesignerSettingsMenuVM
    {
        public List<MenuItem> MenuItems { get; set; }

        public int SelectedIndex => 0;

        public DesignerSettingsMenuVM()
        {
            this.MenuItems = new List<MenuItem>
            {
                new MenuItem(MenuItemType.General, "General"),
                new MenuItem(MenuItemType.Account, "Account")
            };
        }
    }
}
