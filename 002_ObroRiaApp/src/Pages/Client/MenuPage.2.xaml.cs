/*
 * Code-behind for a side menu made of a top list, a bottom list and an add-device button between
 * them, handling width collapse, keyboard navigation and the commands that selections run.
 * Selecting in one list clears the other. Top items run the achievements command or a generic
 * menu-item command, and bottom items run the lock or settings command. Up and Down are
 * intercepted and focus is moved by hand, with IsChangingKeyboardFocus set during the move so the
 * selection handlers ignore the selection churn it causes. Return on a focused item selects it,
 * which then runs its command. A messenger message reselects the first top item, and loading
 * raises a bubbling MenuLoaded routed event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Commands;
using ObroRia.App.Controls;
using ObroRia.Models;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Messages;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MenuItem = ObroRia.Models.MenuItem;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage : Page
    {
        /// <summary>
        /// Bubbling routed event raised on each Loaded, so ancestors can react without holding a
        /// reference to the page.
        /// </summary>
        public static readonly RoutedEvent MenuLoadedEvent =
            EventManager.RegisterRoutedEvent(nameof(MenuLoaded), RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(MenuPage));

        public event RoutedEventHandler MenuLoaded
        {
            add
            {
                AddHandler(MenuLoadedEvent, value);
            }

            remove
            {
                RemoveHandler(MenuLoadedEvent, value);
            }
        }

        /// <summary>
        /// Pixel widths applied to Grid: 206 when expanded, 48 when collapsed.
        /// </summary>
        private static int ExpandedMenuWidth = 206;
        private static int CollapsedMenuWidth = 48;

        public MenuPage()
        {
            InitializeComponent();
            // The view model must already be the DataContext here; if it is null, reading
            // MenuCollapsed throws.
            UpdateWidth();
            // Selecting index 0 goes through TopListBox_SelectionChanged, so the first top item's
            // command runs unless a focus move is in progress.
            Messenger.Default.Register<ShowAllVaultItemsMessage>(this, HandleShowAllVaultItemsMessage);
        }

        private void HandleShowAllVaultItemsMessage(ShowAllVaultItemsMessage m)
        {
            TopListBox.SelectedIndex = 0;
        }

        private MenuViewModel ViewModel
        {
            get
            {
                return DataContext as MenuViewModel;
            }
        }

        private void HamburgerButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggling flips the width straight away, for example from 206 to 48.
            ViewModel.MenuCollapsed = !ViewModel.MenuCollapsed;
            UpdateWidth();
        }

        private void UpdateWidth()
        {
            Grid.Width = ViewModel.MenuCollapsed ? CollapsedMenuWidth : ExpandedMenuWidth;
        }

        private void MenuPage_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            // Right arrow inside either list moves focus out of the menu to the right, using the
            // top list as the starting point in both cases.
            if (e.Key == Key.Right)
            {
                if (TopListBox.IsKeyboardFocusWithin || BottomListBox.IsKeyboardFocusWithin)
                {
                    TopListBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                }
            }
        }

        private void TopListBox_KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                // Return selects the top-list entry whose Type matches the focused item's Type;
                // the first match wins, so with duplicate types the lowest index is chosen.
                ListBoxItem item = Keyboard.FocusedElement as ListBoxItem;
                if (item == null)
                {
                    return;
                }

                MenuItem menuItem = item.DataContext as MenuItem;
                if (menuItem == null)
                {
                    return;
                }

                for (int i = 0; i < TopListBox.Items.Count; ++i)
                {
                    MenuItem currentMenuItem = TopListBox.Items[i] as MenuItem;
                    if (currentMenuItem != null && currentMenuItem.Type == menuItem.Type)
                    {
                        TopListBox.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        private void BottomListBox_KeyDownHandler(object sender, KeyEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            if (e.Key == Key.Return)
            {
                ListBoxItem item = Keyboard.FocusedElement as ListBoxItem;
                if (item == null)
                {
                    return;
                }

                // The index is found from the item's Content; if it is not found, IndexOf gives
                // -1, which clears the selection.
                int i = BottomListBox.Items.IndexOf(item.Content);
                BottomListBox.SelectedIndex = i;
            }
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            switch (e.Key)
            {
                case Key.Up:
                    // Marking the key handled stops the list's built-in arrow navigation, which
                    // would otherwise move the selection together with focus.
                    e.Handled = true;
                    MoveFocus(sender, FocusNavigationDirection.Up);
                    break;
                case Key.Down:
                    e.Handled = true;
                    MoveFocus(sender, FocusNavigationDirection.Down);
                    break;
            }
        }

        /// <summary>
        /// Dispatch depends on the sender's type; a sender that is neither a ListBox nor a Button
        /// is ignored.
        /// </summary>
        private void MoveFocus(object sender, FocusNavigationDirection direction)
        {
            ListBox listBox = sender as ListBox;
            if (listBox != null)
            {
                MoveFocusListBox(listBox, direction);
                return;
            }
            Button button = sender as Button;
            if (button != null)
            {
                MoveFocusButton(button, direction);
                return;
            }
        }

        private void MoveFocusButton(Button button, FocusNavigationDirection direction)
        {
            // Only the add-device button is handled: Up goes to the last container of the top list
            // and Down to the first container of the bottom list. If that container has not been
            // generated yet, it is null and focus stays put.
            if (button == AddDeviceButton)
            {
                ListBoxItem nextFocusedElement = null;
                if (direction == FocusNavigationDirection.Up)
                {
                    nextFocusedElement = TopListBox.ItemContainerGenerator.ContainerFromIndex(TopListBox.Items.Count - 1) as ListBoxItem;
                }
                else if (direction == FocusNavigationDirection.Down)
                {
                    nextFocusedElement = BottomListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                }

                MoveFocusToElement(nextFocusedElement);
            }
        }

        /// <summary>
        /// True only while MoveFocusListBox runs, so the SelectionChanged handlers skip the
        /// selection changes that focus moves produce.
        /// </summary>
        private bool IsChangingKeyboardFocus { get; set; }

        private void MoveFocusListBox(ListBox listBox, FocusNavigationDirection direction)
        {
            IsChangingKeyboardFocus = true;
            // The selected item's container is captured before focus moves so its selection can be
            // restored afterwards.
            ListBoxItem currentlySelectedItem = listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as ListBoxItem;

            ListBoxItem currentlyFocused = Keyboard.FocusedElement as ListBoxItem;

            // PredictFocus gives the neighbouring item in the given direction; the result is null
            // at a list edge or when focus is not on a ListBoxItem.
            ListBoxItem nextFocused = currentlyFocused?.PredictFocus(direction) as ListBoxItem;
            if (nextFocused != null)
            {
                MoveFocusToElement(nextFocused);
                // Very strange we need to set it twice
                nextFocused.Focus();
            }
            else
            {
                // Leaving the bottom of the top list or the top of the bottom list leads to the
                // add-device button; other edges leave focus where it is.
                if (listBox == TopListBox && direction == FocusNavigationDirection.Down)
                {
                    MoveFocusToElement(AddDeviceButton);
                }
                else if (listBox == BottomListBox && direction == FocusNavigationDirection.Up)
                {
                    MoveFocusToElement(AddDeviceButton);
                }
            }

            // Restores the original selection in case focusing changed it, so the arrow keys move
            // focus without moving the selection.
            if (currentlySelectedItem != null)
            {
                currentlySelectedItem.IsSelected = true;
            }

            IsChangingKeyboardFocus = false;
        }

        private void MoveFocusToElement(ListBoxItem nextFocused)
        {
            if (nextFocused != null)
            {
                // Focusing an item can select it, so its earlier state is remembered and an item
                // that was not selected is deselected again.
                bool wasSelected = nextFocused.IsSelected;

                Keyboard.Focus(nextFocused);

                if (!wasSelected)
                {
                    nextFocused.IsSelected = false;
                }
            }
        }

        private void MoveFocusToElement(Button b)
        {
            Keyboard.Focus(b);
        }

        private void TopListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            if (IsChangingKeyboardFocus)
            {
                return;
            }

            MenuItem menuItem = TopListBox.SelectedItem as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            // Clearing the bottom list raises its SelectionChanged, which returns early because
            // its SelectedItem is now null.
            BottomListBox.UnselectAll();
            if (menuItem.Type == MenuItemType.Achievements)
            {
                // Achievements have their own command; every other top item runs
                // MenuItemSelectedCommand with the item as the parameter and this page as the
                // target.
                Commands.Commands.ShowAchievementsPageCommand.Execute(menuItem, this);
            }
            else
            {
                Commands.Commands.MenuItemSelectedCommand.Execute(menuItem, this);
            }
        }

        private void BottomListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!IsLoaded)
            {
                return;
            }

            if (IsChangingKeyboardFocus)
            {
                return;
            }

            MenuItem menuItem = BottomListBox.SelectedItem as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            TopListBox.UnselectAll();
            // Only Lock and Settings act in the bottom list; any other type just clears the top
            // selection. Both commands run with a null parameter and a null target.
            if (menuItem.Type == MenuItemType.Lock)
            {
                Commands.Commands.LockVaultCommand.Execute(null, null);
            }
            else if (menuItem.Type == MenuItemType.Settings)
            {
                Commands.Commands.ShowSettingsPageCommand.Execute(null, null);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(MenuLoadedEvent));
        }
    }
}
