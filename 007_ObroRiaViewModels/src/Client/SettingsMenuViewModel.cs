/*
 * Holds the settings menu: a fixed list of three entries (General, Security, Account) and the
 * index of the selected one, both raising change notifications for binding.
 */
using System.Collections.ObjectModel;

using GalaSoft.MvvmLight.Views;

using ObroRia.Models;
using ObroRia.ViewModels.Shared;

using static ObroRia.ViewModels.Resources.Strings;

namespace ObroRia.ViewModels.Client
{
    public class SettingsMenuViewModel : NavigationViewModel
    {
        ObservableCollection<MenuItem> _menuItems;
        /// <summary>
        /// Starts at 0, which selects the first entry, General, because the index follows the order
        /// the items are added in the constructor.
        /// </summary>
        int _selectedIndex;

        public ObservableCollection<MenuItem> MenuItems
        {
            get { return _menuItems; }

            set
            {
                if (value != _menuItems)
                {
                    _menuItems = value;
                    RaisePropertyChanged();
                }
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }

            set
            {
                if (value != _selectedIndex)
                {
                    _selectedIndex = value;
                    RaisePropertyChanged();
                }
            }
        }

        public SettingsMenuViewModel(INavigationService navigationService) : base(navigationService)
        {
            MenuItems = new ObservableCollection<MenuItem> {
                    new MenuItem(MenuItemType.SettingsGeneral, General),
                    new MenuItem(MenuItemType.SettingsSecurity, Security),
                    new MenuItem(MenuItemType.SettingsAccount, Account)
            };
        }
    }
}
