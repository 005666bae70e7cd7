/*
 * Code-behind for a side menu made of a top list box and a bottom list box, with AddDeviceButton
 * and TweetButton between them. Choosing an item in either list raises a cancellable navigating
 * event, clears the other list so only one item is selected across both, and then runs a static
 * command for that item. Up and Down keys are intercepted so focus moves through top list, buttons
 * and bottom list without changing which item is selected. Both SelectionChanged handlers share
 * IsChangingKeyboardFocus and IgnoreSelectionChange to skip selection changes the page makes
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Commands;
using static ObroRia.App.Windows.ClientWindow;
using ObroRia.Models;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Shared;
using MenuItem = ObroRia.Models.MenuItem;

namespace ObroRia.App.Pages.Client
{
	public partial class MenuPage : Page
	{
		/// <summary>
		/// Null when DataContext is not a MenuViewModel; the constructor, UpdateWidth, the timer
		/// and the load handlers dereference it, so DataContext must already be a MenuViewModel
		/// when they run.
		/// </summary>
		private MenuViewModel ViewModel => DataContext as MenuViewModel;

		/// <summary>
		/// Bubbling event raised from Page_Loaded once the view model's load command has run.
		/// </summary>
		public static readonly RoutedEvent MenuLoadedEvent = EventManager.RegisterRoutedEvent(
			"MenuLoaded",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(MenuPage));

		/// <summary>
		/// Raised on page unload before the view model unloads, and also just before the vault is
		/// locked from the bottom list.
		/// </summary>
		public static readonly RoutedEvent MenuUnloadedEvent = EventManager.RegisterRoutedEvent(
			"MenuUnloaded",
			RoutingStrategy.Bubble,
			typeof(RoutedEventHandler),
			typeof(MenuPage));

		public event RoutedEventHandler MenuLoaded
		{
			add => AddHandler(MenuLoadedEvent, value);
			remove => RemoveHandler(MenuLoadedEvent, value);
		}

		public event RoutedEventHandler MenuUnloaded
		{
			add => AddHandler(MenuUnloadedEvent, value);
			remove => RemoveHandler(MenuUnloadedEvent, value);
		}

		/// <summary>
		/// True only while MoveFocusListBox moves keyboard focus; both SelectionChanged handlers
		/// return early then, so selection flips caused by focus don't navigate.
		/// </summary>
		private bool IsChangingKeyboardFocus { get; set; }

		/// <summary>
		/// One-shot flag set before a cancelled selection is reverted; the next SelectionChanged in
		/// either list consumes it and returns, so the revert does not raise another navigating
		/// event.
		/// </summary>
		private bool IgnoreSelectionChange { get; set; }

		/// <summary>
		/// Pixel widths that UpdateWidth applies to Grid: 206 when expanded, 48 when collapsed.
		/// </summary>
		private static int ExpandedMenuWidth = 206;

		private static int CollapsedMenuWidth = 48;

		public MenuPage()
		{
			InitializeComponent();

			// Applies the stored MenuCollapsed state before the page is first shown.
			UpdateWidth();

			Messenger.Default.Register<ShowAllVaultItemsMessage>(this, HandleShowAllVaultItemsMessage);

			// Calls UpdateTrialInfo every hour at background priority on the constructing thread's
			// dispatcher; ViewModel is read at each tick, so it follows the current DataContext.
			var timer = new DispatcherTimer(TimeSpan.FromHours(1),
				DispatcherPriority.Background,
				(s, e) => ViewModel.UpdateTrialInfo(),
				Dispatcher.CurrentDispatcher);
		}

		// Selects the first item if we navigated to the "Show all items" view
		private void HandleShowAllVaultItemsMessage(ShowAllVaultItemsMessage m)
		{
			// Setting the index raises TopListBox_SelectionChanged, so selecting the first item
			// goes through the usual navigating and cancel path.
			TopListBox.SelectedIndex = 0;
		}

		private void HamburgerButton_Click(object sender, RoutedEventArgs e)
		{
			// Flips the stored state, then resizes: for example, collapsed true gives Grid a width
			// of 48.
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

			if (e.Key == Key.Right)
			{
				if (TopListBox.IsKeyboardFocusWithin ||
				    BottomListBox.IsKeyboardFocusWithin)
				{
					// Right arrow from anywhere in either list sends focus to whatever element
					// WPF's directional navigation finds to the right of TopListBox.
					TopListBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
				}
			}
		}

		private void TopListBox_KeyDownHandler(
			object sender,
			KeyEventArgs e)
		{
			if (!IsLoaded)
			{
				return;
			}

			if (e.Key == Key.Return)
			{
				// selects the selected element in the ListBox on Enter, in order to unfocus
				if (!(Keyboard.FocusedElement is ListBoxItem focusedContainer) ||
				    !(focusedContainer.DataContext is MenuItem menuItem))
				{
					return;
				}

				// Matches by Type rather than by reference, so the first top item with the focused
				// item's Type is selected, which then triggers TopListBox_SelectionChanged.
				for (int i = 0; i < TopListBox.Items.Count; i++)
				{
					if (!(TopListBox.Items[i] is MenuItem item && item.Type == menuItem.Type))
					{
						continue;
					}
					TopListBox.SelectedIndex = i;
					break;
				}
			}
		}

		private void BottomListBox_KeyDownHandler(
			object sender,
			KeyEventArgs e)
		{
			if (!IsLoaded)
			{
				return;
			}

			if (e.Key == Key.Return)
			{
				// selects the selected element in the ListBox on Enter, in order to unfocus
				if (!(Keyboard.FocusedElement is ListBoxItem focusedContainer))
				{
					return;
				}

				// IndexOf returns -1 when the content is not in the list, and setting -1 clears
				// the selection.
				int index = BottomListBox.Items.IndexOf(focusedContainer.Content);
				BottomListBox.SelectedIndex = index;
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
					// Marking the key handled stops the list boxes' default arrow-key navigation;
					// MoveFocus takes over instead.
					e.Handled = true;
					MoveFocus(sender, FocusNavigationDirection.Up);
					break;
				case Key.Down:
					e.Handled = true;
					MoveFocus(sender, FocusNavigationDirection.Down);
					break;
			}
		}

		// Vertical navigation between the top list, the buttons and the bottom list
		private void 
			MoveFocus(
			object sender,
			FocusNavigationDirection direction)
		{
			// Only ListBox and Button senders are handled; any other sender is ignored.
			if (sender is ListBox listBox)
			{
				MoveFocusListBox(listBox, direction);
			}
			else if (sender is Button button)
			{
				MoveFocusButton(button, direction);
			}
		}

		private void MoveFocusButton(Button button, FocusNavigationDirection direction)
		{
			if (button == AddDeviceButton)
			{
				if (direction == FocusNavigationDirection.Up)
				{
					// Up from AddDeviceButton goes to the last top-list container;
					// ContainerFromIndex gives null if that container is not generated, and
					// MoveFocusToElement then does nothing.
					var focus =
						TopListBox.ItemContainerGenerator.ContainerFromIndex(TopListBox.Items.Count - 1) as ListBoxItem;
					MoveFocusToElement(focus);
				}
				else if (direction == FocusNavigationDirection.Down)
				{
					// Down order is top list, AddDeviceButton, TweetButton, bottom list; Up walks
					// the same chain back.
					MoveFocusToElement(TweetButton);
				}
			}
			else if (button == TweetButton)
			{
				if (direction == FocusNavigationDirection.Up)
				{
					MoveFocusToElement(AddDeviceButton);
				}
				else if (direction == FocusNavigationDirection.Down)
				{
					// Down from TweetButton enters the bottom list at its first item, or does
					// nothing if that container is null.
					var focus = BottomListBox.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
					MoveFocusToElement(focus);
				}
			}
		}

		private void MoveFocusListBox(ListBox listBox, FocusNavigationDirection direction)
		{
			IsChangingKeyboardFocus = true;

			// Captured before focus moves so the item marking the open page can be reselected
			// afterwards.
			var selectedElement =
				listBox.ItemContainerGenerator.ContainerFromItem(listBox.SelectedItem) as ListBoxItem;

			var focusedElement = Keyboard.FocusedElement as ListBoxItem;
			// PredictFocus returns the neighbouring item in the given direction; at a list edge it
			// yields no ListBoxItem, which falls through to the button branches.
			var nextFocused = focusedElement?.PredictFocus(direction) as ListBoxItem;

			if (nextFocused != null)
			{
				MoveFocusToElement(nextFocused);
				nextFocused.Focus();
			}
			else if (listBox == TopListBox && direction == FocusNavigationDirection.Down)
			{
				// Leaving the top list downward lands on AddDeviceButton, and leaving the bottom
				// list upward lands on TweetButton.
				MoveFocusToElement(AddDeviceButton);
			}
			else if (listBox == BottomListBox && direction == FocusNavigationDirection.Up)
			{
				MoveFocusToElement(TweetButton);
			}

			// restore `selectedElement`, because we rely on `IsSelected` to show which page is currently opened
			if (selectedElement != null)
			{
				selectedElement.IsSelected = true;
			}

			// Cleared at the end so later user selections navigate again.
			IsChangingKeyboardFocus = false;
		}

		private void MoveFocusToElement(ListBoxItem nextFocused)
		{
			// when the next element to be focused is not the currently selected one, don't let it become active
			if (nextFocused != null)
			{
				// Remembering the prior state lets the code undo any selection that focusing
				// causes, so focus alone never changes the open page.
				bool originalSelected = nextFocused.IsSelected;
				Keyboard.Focus(nextFocused);
				if (!originalSelected)
				{
					// revert `IsSelected` for the new focused element
					nextFocused.IsSelected = false;
				}
			}
		}

		private void MoveFocusToElement(Button b)
		{
			Keyboard.Focus(b);
		}

		// Prevent selecting more than one element
		private void TopListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || IsChangingKeyboardFocus)
			{
				return;
			}

			if (IgnoreSelectionChange)
			{
				IgnoreSelectionChange = false;
				return;
			}

			var menuItem = TopListBox.SelectedItem as MenuItem;

			if (menuItem == null)
			{
				return;
			}
			
			var navigatingEventArgs = new NavigatingRoutedEventArgs();
			this.RaiseEvent(navigatingEventArgs);
			if (navigatingEventArgs.Cancel)
			{
				IgnoreSelectionChange = true;
				// Reverts to the item that was just deselected, or null if there was none; the
				// flag makes the resulting SelectionChanged return at once.
				TopListBox.SelectedItem = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] : null;
				return;
			}

			// Clearing the other list keeps a single selected item across both lists.
			BottomListBox.UnselectAll();

			if (menuItem.Type == MenuItemType.Achievements)
			{
				// Achievements raises a second navigating event and stops without running its
				// command if that one is cancelled.
				var unloadingArgs = new NavigatingRoutedEventArgs();
				this.RaiseEvent(unloadingArgs);

				if (unloadingArgs.Cancel)
				{
					return;
				}

				Commands.Commands.ShowAchievementsPageCommand.Execute(menuItem, this);
				return;
			}

			// Every other top item type goes to the generic selection command with this page as
			// the target.
			Commands.Commands.MenuItemSelectedCommand.Execute(menuItem, this);
		}

		// Prevent selecting more than one element
		private void BottomListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!IsLoaded || IsChangingKeyboardFocus)
			{
				return;
			}

			if (IgnoreSelectionChange)
			{
				IgnoreSelectionChange = false;
				return;
			}

			var menuItem = BottomListBox.SelectedItem as MenuItem;

			if (menuItem == null)
			{
				return;
			}

			var navigatingEventArgs = new NavigatingRoutedEventArgs();
			this.RaiseEvent(navigatingEventArgs);
			if (navigatingEventArgs.Cancel)
			{
				IgnoreSelectionChange = true;
				BottomListBox.SelectedItem = (e.RemovedItems.Count > 0) ? e.RemovedItems[0] : null;
				return;
			}

			TopListBox.UnselectAll();

			// Lock raises MenuUnloaded before locking, Settings opens the settings page, and any
			// other bottom type only clears the top selection.
			if (menuItem.Type == MenuItemType.Lock)
			{
				this.RaiseEvent(new RoutedEventArgs(MenuUnloadedEvent));
				Commands.Commands.LockVaultCommand.Execute(null, null);
			}
			else if (menuItem.Type == MenuItemType.Settings)
			{
				Commands.Commands.ShowSettingsPageCommand.Execute(null, null);
			}
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			// Loading is announced after the view model loads; on unload the order is reversed,
			// with MenuUnloaded raised before the view model unloads.
			ViewModel.LoadCommand.Execute(null);
			this.RaiseEvent(new RoutedEventArgs(MenuLoadedEvent));
		}

		private void Page_Unloaded(object sender, RoutedEventArgs e)
		{
			this.RaiseEvent(new RoutedEventArgs(MenuUnloadedEvent));
			ViewModel.UnloadCommand.Execute(null);
		}
	}
}
