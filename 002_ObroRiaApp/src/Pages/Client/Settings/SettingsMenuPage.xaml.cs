/*
 * Shows, in the details pane, the settings page for the menu item the view model has selected, and
 * swaps that page whenever the view model reports a SelectedIndex change. Releasing Left while
 * focus is inside the menu list moves focus to the left.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.Models;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client.Settings
{
    public partial class SettingsMenuPage : Page
    {
        /// <summary>
        /// This is null when the DataContext is not a SettingsMenuViewModel, and the constructor
        /// uses it right after InitializeComponent.
        /// </summary>
        private SettingsMenuViewModel ViewModel => this.DataContext as SettingsMenuViewModel;
        public SettingsMenuPage()
        {
            InitializeComponent();
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // Builds the pane for the starting selection, since no change event fires for it.
            SelectedIndexChanged();
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals("SelectedIndex"))
                SelectedIndexChanged();
        }

        private void SelectedIndexChanged()
        {
            // SelectedIndex must be a valid index into MenuItems; for example, -1 would throw
            // here.
            var selectedItem = ViewModel.MenuItems[ViewModel.SelectedIndex];

            var detailsPaneContent = DetailsPane.Content;

            // Create the needed details pane content or do nothing if it already exists
            switch (selectedItem.Type)
            {
                case MenuItemType.General:
                    // Reselecting the same type keeps the existing page instance rather than
                    // creating a new one.
                    if (!(detailsPaneContent is SettingsGeneralPage))
                        DetailsPane.Content = new SettingsGeneralPage();
                    break;
                case MenuItemType.Security:
                    if (!(detailsPaneContent is SettingsSecurityPage))
                        DetailsPane.Content = new SettingsSecurityPage();
                    break;
                case MenuItemType.Account:
                    if (!(detailsPaneContent is SettingsAccountPage))
                        DetailsPane.Content = new SettingsAccountPage();
                    break;
                default:
                    break;
            }
        }

        private void SettingsMenuPage_OnKeyUp(object sender, KeyEventArgs e)
        {
            if(e.Key != Key.Left)
                return;

            if (SettingsListBox.IsKeyboardFocusWithin)
            {
                SettingsListBox.MoveFocus( new TraversalRequest(FocusNavigationDirection.Left));
            }
        }
    }

}
