/*
 * Code-behind for a WPF page that shows vault items in a searchable list, with optional
 * initial-letter group headers, a pinned header for the top visible item and a details pane that
 * hosts one detail page at a time. Most behaviour is driven by the view model's PropertyChanged
 * event. A selection change builds or reuses a detail page, ShowHeaders or Items changes switch
 * grouping, and empty-list and search-text changes start or stop a video through the base page.
 * Adding items, clearing the search, keyboard navigation and mouse selection first ask the hosted
 * detail page about unsaved changes and stop when it reports some.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using ObroRia.App.Pages.Client.VaultItemDetailPages;
using ObroRia.App.Pages.Shared;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ObroRia.App.Pages.Client
{
    // ReSharper disable once RedundantExtendsListEntry
    public partial class VaultItemListPage : VLCPlayerPageBase
    {
        #region Properties

        /// <summary>
        /// Hands the base player page the Image element named ImageControl, which PlayVideo and
        /// StopVideo below draw into.
        /// </summary>
        protected override Image ImageControlElement => ImageControl;

        /// <summary>
        /// Grouping path into each list entry's DisplayItem.NameInitial, so each group holds the
        /// items sharing one initial; this is the same value UpdatePinnedHeader shows.
        /// </summary>
        public static readonly string NameInitialPropertyDescription = "DisplayItem.NameInitial";
        /// <summary>
        /// Null whenever DataContext is not a VaultItemListViewModel; no member of this page checks
        /// for that before use.
        /// </summary>
        private VaultItemListViewModel ViewModel => DataContext as VaultItemListViewModel;

        #endregion

        #region Constructors

        public VaultItemListPage()
        {
            // The view model is read straight after InitializeComponent, so DataContext must
            // already hold a VaultItemListViewModel here or the subscription below throws a
            // NullReferenceException.
            InitializeComponent();
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            ((INotifyCollectionChanged)VaultItemListView.Items).CollectionChanged += ItemsOnCollectionChanged;
        }

        /// <summary>
        /// Delegates to the hosted detail page; callers treat true as a reason to abandon their
        /// action, and an empty pane or any other content yields false.
        /// </summary>
        public bool CheckForUnsavedChanges()
        {
            if (DetailsPane.Content is VaultItemDetailPageBase pane)
            {
                return pane.CheckForUnsavedChanges();
            }

            return false;
        }

        /// <summary>
        /// Same check, also reporting whether the detail page showed a dialog; dialogShown stays
        /// false when no detail page is hosted.
        /// </summary>
        public bool CheckForUnsavedChanges(out bool dialogShown)
        {
            dialogShown = false;

            if (DetailsPane.Content is VaultItemDetailPageBase pane)
            {
                return pane.CheckForUnsavedChanges(out dialogShown);
            }

            return false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The branches are exclusive and tried in order, so a SearchBoxText change reaches only
        /// the first of its two matching branches.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ViewModel.SelectedIndex)))
            {
                SelectionChanged();
            }
            else if (args.PropertyName.Equals(nameof(ViewModel.ShowHeaders)))
            {
                UpdateDisplayedHeaders();
            }
            else if (args.PropertyName.Equals(nameof(ViewModel.IsEmpty)))
            {
                // The video branch does nothing until the named Image control exists.
                if (ImageControl == null)
                {
                    return;
                }
                if (ViewModel.IsEmpty)
                {
                    PlayVideo(ViewModel.BearFacePalmVideoPath);
                }
                else
                {
                    StopVideo();
                }
            }
            else if (ViewModel.IsEmpty && args.PropertyName.Equals(nameof(ViewModel.SearchBoxText)) && ImageControl?.Visibility != Visibility.Visible)
            {
                // Reached when a search change leaves the list empty and the image is not yet
                // visible, so a search with no matches starts the video.
                PlayVideo(ViewModel.BearFacePalmVideoPath);
            }
            else if (ViewModel.IsEmpty && args.PropertyName.Equals(nameof(ViewModel.SearchBoxText)) && string.IsNullOrEmpty(ViewModel.SearchBoxText))
            {
                // Reached only when the image is already visible, the list is still empty and the
                // search text has been cleared.
                StopVideo();
            }
            else if (args.PropertyName.Equals(nameof(ViewModel.Items)))
            {
                UpdateDisplayedHeaders();
            }
            else if (args.PropertyName.Equals(nameof(ViewModel.IsLoading)))
            {
                // Mouse.OverrideCursor applies to the whole application; Arrow is written instead
                // of null, so an override stays in place after loading ends.
                Mouse.OverrideCursor = ViewModel.IsLoading ? Cursors.AppStarting : Cursors.Arrow;
            }
        }

        private void UpdateDisplayedHeaders()
        {
            if (ViewModel.ShowHeaders)
            {
                EnableGrouping();
            }
            else
            {
                DisableGrouping();
            }
        }

        /// <summary>
        /// Refreshes the pinned header only while the list has no visible vertical scrollbar;
        /// otherwise the refresh is left to VaultItemListView_OnScrollChanged.
        /// </summary>
        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // The element hit at (5,5) is usually deep inside an item template, so the tree walk
            // below climbs to the enclosing ScrollViewer.
            var hit = VisualTreeHelper.HitTest(VaultItemListView, new Point(5, 5));
            if (GetElementFromListView<ScrollViewer>(hit?.VisualHit, VaultItemListView)?.ComputedVerticalScrollBarVisibility != Visibility.Visible)
            {
                // Forces layout first so the hit test inside UpdatePinnedHeader sees the
                // containers for the changed items.
                VaultItemListView.UpdateLayout();
                UpdatePinnedHeader();
            }
        }

        private void AddNewButton_Click(object sender, RoutedEventArgs e)
        {
            addNewPopup.IsOpen = true;
        }

        private void AddNewListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // UnselectAll below raises this handler again with index -1, which this guard ignores.
            if (addNewListBox.SelectedIndex != -1)
            {
                var selected = addNewListBox.SelectedValue;

                addNewPopup.IsOpen = false;
                addNewListBox.UnselectAll();
                // Also clears the view model's copy of the choice, so the same entry can be picked
                // again next time.
                ViewModel.AddNewSelectedItem = null;

                if (selected is ObroRia.Models.MenuItem item)
                {
                    AddNewItem(item.Type);
                }
            }
        }

        /// <summary>
        /// Unknown types leave rightPane null, so the details pane is cleared rather than left
        /// showing the previous item.
        /// </summary>
        private void AddNewItem(MenuItemType type)
        {
            if (CheckForUnsavedChanges())
            {
                return;
            }

            // The command runs before the page is placed; SelectionChanged leaves the pane
            // untouched while ViewModel.AddingItem is set, so the page created here is not
            // replaced.
            ViewModel.AddNewVaultItemCommand.Execute(type);
            VaultItemDetailPageBase rightPane = null;

            switch (type)
            {
                case MenuItemType.NewLogin:
                    rightPane = new LoginItemDetailPage();
                    break;
                case MenuItemType.CreditCard:
                    rightPane = new CreditCardItemDetailPage();
                    break;
                case MenuItemType.NewNote:
                    rightPane = new NoteItemDetailPage();
                    break;
            }
            rightPane?.AddNewVaultItem();

            DetailsPane.Content = rightPane;
        }

        private void AddCreditCardButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewItem(MenuItemType.CreditCard);
        }

        private void AddNoteButton_Click(object sender, RoutedEventArgs e)
        {
            AddNewItem(MenuItemType.NewNote);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs LoadCommand and then ReloadCommand on every Loaded event.
            ViewModel.LoadCommand.Execute(null);
            ViewModel.ReloadCommand.Execute(null);

            KeyDown += OnKeyDownHandler;
            SearchBox.Focus();
        }

        /// <summary>
        /// Escape clears the text only while the search box has keyboard focus;
        /// SearchBox_OnPreviewKeyDown also clears ViewModel.SearchBoxText on Escape.
        /// </summary>
        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (Key.Escape == e.Key)
            {
                if (SearchBox.IsKeyboardFocused)
                {
                    SearchBox.Text = "";
                }
            }
        }

        private void VaultItemListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            VaultItemListView.ScrollIntoView(VaultItemListView.SelectedItem);
        }

        /// <summary>
        /// Chooses what the details pane shows for ViewModel.SelectedVaultItem: nothing, a partial
        /// page for items without content, a new typed page or the page already hosted.
        /// </summary>
        private void SelectionChanged()
        {
            var vaultItem = ViewModel.SelectedVaultItem;
            var prevVaultItem = ViewModel.PreviousSelectedVaultItem;

            if (vaultItem == null)
            {
                DetailsPane.Content = null;

                return;
            }

            // If an item is being added, do not change the right pane as it was set in the add button event handler.
            if (ViewModel.AddingItem)
            {
                return;
            }

            VaultItemDetailPageBase viewModelCurrentControl;

            if (vaultItem.Content == null)
            {
                // Items whose Content is null get the read-only partial page in place of a typed
                // detail page.
                var partialDetailPane = new PartialItemDetailPage();
                partialDetailPane.SetItem(vaultItem);

                DetailsPane.Content = partialDetailPane;
                return;
            }

            // Example: moving from one LoginItem to another reuses the hosted LoginItemDetailPage,
            // while moving from a LoginItem to a NoteItem builds a new NoteItemDetailPage; while
            // DateFilledUpdateInProgress is set, the hosted page is always reused.
            bool refreshRequired = ( // If a control is being updated
                !ViewModel.DateFilledUpdateInProgress &&
                    // If the controls are uninitialized, this is the first time viewing the vault
                    (DetailsPane.Content == null || prevVaultItem == null ||
                     prevVaultItem.Content == null ||
                     // If the controls are different types
                     prevVaultItem.GetType() != vaultItem.GetType())

                );

            viewModelCurrentControl = DetailsPane.Content as VaultItemDetailPageBase;

            if (refreshRequired)
            {
                switch (vaultItem)
                {
                    case LoginItem _:
                        viewModelCurrentControl = new LoginItemDetailPage();
                        break;
                    case NoteItem _:
                        viewModelCurrentControl = new NoteItemDetailPage();
                        break;
                    case CreditCardItem _:
                        viewModelCurrentControl = new CreditCardItemDetailPage();
                        break;
                }

                DetailsPane.Content = viewModelCurrentControl;
            }
            else if (viewModelCurrentControl == null)
            {
                // Reuse was chosen but the pane holds no detail page, so nothing is shown.
                return;
            }
            

            // The in-progress flag is passed on so the detail page can tell a date-filled refresh
            // apart from a fresh selection.
            viewModelCurrentControl.ShowVaultItem(vaultItem, ViewModel.DateFilledUpdateInProgress);
        }

        private void VaultItemListView_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdatePinnedHeader();
        }

        private void SortBy_OnClick(object sender, RoutedEventArgs e)
        {
            SortByPopup.IsOpen = !SortByPopup.IsOpen;
        }

        private void SortByListView_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortByPopup.IsOpen = false;
        }

        private void UpdatePinnedHeader()
        {
            // An empty list clears the header and skips the hit test, which would find no item.
            if (ViewModel.Items.Count == 0)
            {
                PinnedHeader.Text = "";
                return;
            }
            // This is a stupid workaround for WPF
            // The easily accessible alternation counter is actually a number that increments for every non-empty item in the list
            VaultItemListView.AlternationCount = 0;
            // Setting the count to the number of items gives each container its own alternation
            // index from 0 to Count - 1.
            VaultItemListView.AlternationCount = ViewModel.Items.Count;
            
            // The item under (5,5) is the topmost visible row, so the pinned header shows its
            // initial; if the hit is not on a list entry, the previous text stays.
            var hit = VisualTreeHelper.HitTest(VaultItemListView, new Point(5, 5));
            var item = GetElementFromListView<ListViewItem>(hit?.VisualHit, VaultItemListView);

            if (item != null)
            {
                if (item.Content is DisplayDataItem<DisplayVaultItem, VaultItem> downcastedItem)
                {
                    PinnedHeader.Text = downcastedItem.DisplayItem.NameInitial;
                }
            }
        }

        /// <summary>
        /// Walks visual parents upward from topObject and returns the nearest T; it stops before
        /// the list view itself, so it returns null on a null start, on reaching listView or on
        /// reaching the tree root.
        /// </summary>
        private T GetElementFromListView<T>(DependencyObject topObject, ListView listView) where T : DependencyObject
        {
            if (topObject != null)
            {
                var current = topObject;

                while (current != null && !current.Equals(listView))
                {
                    if (current is T element)
                    {
                        return element;
                    }

                    current = VisualTreeHelper.GetParent(current);
                }
            }
            return null;
        }

        private void ClearIcon_OnClick(object sender, RoutedEventArgs e)
        {
            if (CheckForUnsavedChanges())
            {
                return;
            }

            // Not reached while unsaved changes are reported, so the filtered list stays as it is.
            ViewModel.SearchBoxText = "";
        }

        private void SearchBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // In a preview handler, marking the key handled stops it before the TextBox sees it,
            // so no keystroke reaches the search box while unsaved changes are reported.
            if (CheckForUnsavedChanges())
            {
                e.Handled = true;

                return;
            }

            if (e.Key == Key.Escape)
            {
                ViewModel.SearchBoxText = "";
            }
            else if (e.Key == Key.Down && VaultItemListView.Items.Count != 0)
            {
                // Down selects the first item and focuses its container; the container can be null
                // if it has not been generated yet, and then only the selection changes.
                VaultItemListView.SelectedIndex = 0;
                (VaultItemListView.ItemContainerGenerator.ContainerFromIndex(0) as ListViewItem)?.Focus();
                // Handled so the TextBox does not also act on the Down key.
                e.Handled = true;
            }
        }

        private void VaultItemListPage_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Left)
            {
                return;
            }

            if (VaultItemListView.IsKeyboardFocusWithin)
            {
                // Focus moves left from the search box's position, not from the list item that has
                // focus.
                SearchBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
        }
        
        private void VaultItemListView_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus arrives from the window, for example on reactivation, it is passed on to
            // the selected item's container; ListViewItem derives from ListBoxItem, so the cast
            // matches.
            if (VaultItemListView.SelectedIndex != -1 && e.OldFocus is Window)
            {
                (VaultItemListView.ItemContainerGenerator.ContainerFromIndex(VaultItemListView.SelectedIndex) as ListBoxItem)?.Focus();
            }
            else if (e.OldFocus != null && !(e.NewFocus is ListViewItem))
            {
                // Focus landing on the list itself, not on an item, is sent back to the element
                // that had it.
                Keyboard.Focus(e.OldFocus);
                e.Handled = true;
            }
        }

        private void VaultItemListView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up on the focused first item hands focus back to the search box instead of leaving
            // the list.
            if (e.Key == Key.Up && VaultItemListView.Items.Count != 0 && VaultItemListView.SelectedIndex == 0 && VaultItemListView.ItemContainerGenerator.ContainerFromIndex(VaultItemListView.SelectedIndex) is ListBoxItem selected && selected.IsFocused)
            {
                SearchBox.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.PageUp || e.Key == Key.PageDown)
            {
                // Navigation keys are swallowed only while unsaved changes are reported; otherwise
                // Handled is set to false and the list moves normally.
                e.Handled = CheckForUnsavedChanges();
            }
        }
        
        private void EnableGrouping()
        {
            // Each call adds another group description; DisableGrouping removes all of them at
            // once.
            CollectionViewSource.GetDefaultView(VaultItemListView.ItemsSource).GroupDescriptions.Add(new PropertyGroupDescription(NameInitialPropertyDescription));

            // Keeps item virtualization on while groups are shown.
            VirtualizingStackPanel.SetIsVirtualizingWhenGrouping(VaultItemListView, true);
        }

        private void DisableGrouping()
        {
            CollectionViewSource.GetDefaultView(VaultItemListView.ItemsSource).GroupDescriptions.Clear();

            VirtualizingStackPanel.SetIsVirtualizingWhenGrouping(VaultItemListView, false);
        }

        private void ImportLoginsButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.HandleImportLogins();
        }
        
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadCommand.Execute(null);
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            VaultItemListView.SelectAll();
        }

        private void Trash_Click(object sender, RoutedEventArgs e)
        {
            // The list's own SelectedItems collection is passed, so the command acts on every
            // highlighted row, including rows picked with SelectAll.
            ViewModel.TrashItemsCommand.Execute(VaultItemListView.SelectedItems);
        }

        private void Restore_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RestoreItemsCommand.Execute(VaultItemListView.SelectedItems);
        }

        private void PermanentlyDelete_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.PermanentlyDeleteItemsCommand.Execute(VaultItemListView.SelectedItems);
        }

        private void ContextMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            // Refreshes the view model's modifiable state for the current selection each time the
            // context menu opens.
            ViewModel.UpdateIsSelectionModifiable(VaultItemListView.SelectedItems);
        }

        private void ListViewItem_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }

            // Handling the preview event cancels the click, so the selection stays on the item
            // with unsaved changes.
            if (CheckForUnsavedChanges(out var dialogShown))
            {
                e.Handled = true;

                return;
            }

            if (dialogShown)
            {
                if (sender is ListViewItem item && item.DataContext is DisplayDataItem<DisplayVaultItem, VaultItem> downcastedItem)
                {
                    // The clicked entry's index is written to the view model directly; IndexOf
                    // returns -1 if the entry is no longer in Items.
                    ViewModel.SelectedIndex = ViewModel.Items.IndexOf(downcastedItem);
                }
            }
        }
        
        #endregion
    }
}
