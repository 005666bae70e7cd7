/*
 * Keeps the settings detail pane in step with the menu selection. Each SelectedIndex change
 * reported by the view model looks up the selected menu item and swaps in the detail page that
 * matches its type. A key handler lets the Left arrow move focus out of the menu list.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client;
using System.Windows.Input;
using ObroRia.Models;

namespace ObroRia.App.Pages.Client.Settings
{
    public partial class SettingsMenuPage : Page
    {
        private SettingsMenuViewModel ViewModel => DataContext as SettingsMenuViewModel;

        public SettingsMenuPage()
        {
            InitializeComponent();
            // This relies on InitializeComponent having set DataContext to a
            // SettingsMenuViewModel; otherwise ViewModel is null here and the constructor throws.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }
        
        #region Event handling

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ViewModel.SelectedIndex)))
            {
                SelectedIndexChanged();
            }
        }

        private void SelectedIndexChanged()
        {
            // SelectedIndex is used directly as an index, so it must lie within MenuItems; for
            // example, index 1 picks MenuItems[1].
            var menuItem = ViewModel.MenuItems[ViewModel.SelectedIndex];
            var currentDetailedPage = DetailsPane.Content;
            
            switch (menuItem.Type)
            {
                case MenuItemType.GeneralSettings:
                    // A new page is created only when the pane shows a different type, so
                    // reselecting the current entry keeps the existing page and its state.
                    if (!(currentDetailedPage is SettingsGeneralPage))
                    {
                        DetailsPane.Content = new SettingsGeneralPage();
                    }
                    break;
                case MenuItemType.Account:
                    if (!(currentDetailedPage is SettingsAccountPage))
                    {
                        DetailsPane.Content = new SettingsAccountPage();
                    }
                    break;
                case MenuItemType.SecuritySettings:
                    if (!(currentDetailedPage is SettingsSecurityPage))
                    {
                        DetailsPane.Content = new SettingsSecurityPage();
                    }
                    break;
                // Any other menu item type leaves the pane unchanged.
                default:
                    break;
            }
        }
        
        // Needed for keyboard control
        private void SettingsMenuPage_OnKeyUp(object sender, KeyEventArgs e)
        {
            // Only the Left key is acted on, and only while focus is inside the list, where it
            // pushes focus leftwards out of the list.
            if (e.Key != Key.Left)
            {
                return;
            }

            if (SettingsListBox.IsKeyboardFocusWithin)
            {
                SettingsListBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
        }

        #endregion
    }
}
