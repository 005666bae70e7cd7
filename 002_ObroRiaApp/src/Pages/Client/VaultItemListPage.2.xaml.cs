/*
 * Code-behind for a page that pairs a vault item list with a details pane and reacts to property
 * changes on its view model. A selection change either swaps in a new detail page or reuses the
 * current one, then sends the item through the default Messenger, addressed to that page's detail
 * view model type. ShowHeaders switches grouping of the list's default collection view by name
 * initial on or off. IsEmpty and search text changes start or stop a video in the image control. A
 * pinned header shows the name initial of the row under the list's top-left corner, refreshed on
 * scroll and on collection changes.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Pages.Client.VaultItemDetailPages;
using ObroRia.App.Pages.Shared;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Messages;
using MenuItem = ObroRia.Models.MenuItem;

namespace ObroRia.App.Pages.Client {
    public partial class VaultItemListPage : VLCPlayerPageBase {
        /// <summary>
        /// Binding path for grouping; it names the same DisplayItem.NameInitial value that
        /// UpdatePinnedHeader reads from each row.
        /// </summary>
        public static readonly string NameInitialPropertyDescription = "DisplayItem.NameInitial";
        /// <summary>
        /// Supplies the base class with the XAML image control that the video is played into.
        /// </summary>
        protected override Image ImageControlElement => ImageControl;

        /// <summary>
        /// Null when DataContext is not a VaultItemListViewModel, and the handlers below
        /// dereference it without checking.
        /// </summary>
        private VaultItemListViewModel ViewModel => DataContext as VaultItemListViewModel;

        public VaultItemListPage() {
            InitializeComponent();
            // Subscribing here requires InitializeComponent to have already set DataContext to the
            // view model, otherwise this line throws.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            VaultItemListView.Items.CollectionChanged += ItemsOnCollectionChanged;
        }

        /// <summary>
        /// Each branch returns once handled, so branch order decides which case wins when several
        /// conditions hold for the same change.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
            if (args.PropertyName.Equals(nameof(ViewModel.SelectedIndex))) {
                SelectionChanged();
                return;
            }

            if (args.PropertyName.Equals(nameof(ViewModel.ShowHeaders))) {
                UpdateDisplayedHeaders();
                return;
            }

            if (args.PropertyName.Equals(nameof(ViewModel.IsEmpty))) {
                if (ImageControl == null) {
                    return;
                }
                if(ViewModel.IsEmpty){
                   PlayVideo(ViewModel.BearFacePalmVideoPath);
                   return;
               }
                StopVideo();
                return;
            }
            
            // Empty list plus a search text change while the image is hidden restarts the video,
            // for example typing a search that matches nothing.
            if (ViewModel.IsEmpty && args.PropertyName.Equals(nameof(ViewModel.SearchBoxText)) &&
                (ImageControl?.Visibility != Visibility.Visible)) {
                PlayVideo(ViewModel.BearFacePalmVideoPath);
                return;
            }
            
            // Reached only when the earlier check did not return, so the image is already visible;
            // clearing the search text then stops the video.
            if (ViewModel.IsEmpty && args.PropertyName.Equals(nameof(ViewModel.SearchBoxText)) &&
                string.IsNullOrEmpty(ViewModel.SearchBoxText)) {
                StopVideo();
                return;
            }

            // A new Items collection can bring a new default view without group descriptions, so
            // grouping is applied again.
            if (args.PropertyName.Equals(nameof(ViewModel.Items))) {
                UpdateDisplayedHeaders();
            }
        }

        private void UpdateDisplayedHeaders() {
            if (ViewModel.ShowHeaders) {
                EnableGrouping();
            }
            else {
                DisableGrouping();
            }
        }

        /// <summary>
        /// Hit-tests just inside the top-left corner and walks up to the ScrollViewer; if none is
        /// found or its vertical bar is hidden, layout is forced and the pinned header refreshed
        /// here.
        /// </summary>
        private void ItemsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs) {
            var element = VisualTreeHelper.HitTest(VaultItemListView, new Point(5, 5));
            var descendent = GetElementFromListView<ScrollViewer>(element?.VisualHit, VaultItemListView);
            if (descendent?.ComputedVerticalScrollBarVisibility != Visibility.Visible) {
                VaultItemListView.UpdateLayout();
                UpdatePinnedHeader();
            }
        }

        private void AddNewButton_Click(object sender, RoutedEventArgs e) {
            addNewPopup.IsOpen = true;
        }

        /// <summary>
        /// Closing the popup and unselecting lets the same entry be chosen again, since
        /// SelectionChanged fires only when the selection actually changes.
        /// </summary>
        private void AddNewListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (addNewListBox.SelectedIndex != -1) {
                var selectedValue = addNewListBox.SelectedValue;
                addNewPopup.IsOpen = false;
                addNewListBox.UnselectAll();
                ViewModel.AddNewSelectedItem = null;

                // Values that are not menu items are ignored after the reset above.
                if (!(selectedValue is MenuItem menuItem))
                    return;

                AddNewItem(menuItem.Type);
            }
        }

        /// <summary>
        /// The command runs before the page is built; any type other than login or credit card
        /// leaves the page null, which clears the details pane.
        /// </summary>
        private void AddNewItem(MenuItemType type) {
            ViewModel.AddNewVaultItemCommand.Execute(type);

            VaultItemDetailPageBase vaultItemDetailPage = null;
            switch (type) {
                case MenuItemType.LoginType:
                    vaultItemDetailPage = new LoginItemDetailPage();
                    break;
                case MenuItemType.CreditCardType:
                    vaultItemDetailPage = new CreditCardItemDetailPage();
                    break;
                default:
                    break;
            }

            if (vaultItemDetailPage != null) {
                vaultItemDetailPage.AddNewVaultItem();
            }

            DetailsPane.Content = vaultItemDetailPage;
        }

        private void AddCreditCardButton_Click(object sender, RoutedEventArgs e) {
            AddNewItem(MenuItemType.CreditCardType);
        }

        /// <summary>
        /// Reloads the list on every Loaded event before keys are handled.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e) {
            ViewModel.ReloadCommand.Execute(null);
            KeyDown += OnKeyDownHandler;
        }

        private void OnKeyDownHandler(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape && SearchBox.IsKeyboardFocused)
            {
                SearchBox.Text = "";
            }
        }

        private void VaultItemListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            VaultItemListView.ScrollIntoView(VaultItemListView.SelectedItem);
        }

        /// <summary>
        /// No selection clears the pane; while an item is being added the add page is left in
        /// place; an item with no Content gets the partial detail page.
        /// </summary>
        private void SelectionChanged() {
            var selectedItem = ViewModel.SelectedVaultItem;
            var previousItem = ViewModel.PreviousSelectedVaultItem;

            if (selectedItem == null) {
                DetailsPane.Content = null;
                return;
            }

            if (ViewModel.AddingItem) {
                return;
            }

            if (selectedItem.Content == null) {
                var partialItemDetailPage = new PartialItemDetailPage();
                partialItemDetailPage.SetItem(selectedItem);
                DetailsPane.Content = partialItemDetailPage;
                return;
            }

            // Example: previous item a login and new item a note gives true, so a new note page is
            // created. Login to login with both contents loaded and the pane filled gives false,
            // so the existing page is reused and only the message is sent.
            var detailPageChanged = DetailsPane.Content == null ||
                                    previousItem == null ||
                                    previousItem.Content == null ||
                                    previousItem.GetType() != selectedItem.GetType();

            // Messenger's second type argument limits delivery to recipients of that view model
            // type; items of any other type change neither the pane nor send a message.
            switch(selectedItem) {
                case LoginItem li:
                    if (detailPageChanged) {
                        DetailsPane.Content = new LoginItemDetailPage();
                    }
                    Messenger.Default.Send<ShowVaultItemDetailMessage, LoginItemDetailViewModel>(
                        new ShowVaultItemDetailMessage(selectedItem));
                    break;
                case NoteItem ni:
                    if (detailPageChanged) {
                        DetailsPane.Content = new NoteItemDetailPage();
                    }
                    Messenger.Default.Send<ShowVaultItemDetailMessage, NoteItemDetailViewModel>(
                        new ShowVaultItemDetailMessage(selectedItem));
                    break;
                case CreditCardItem cci:
                    if (detailPageChanged) {
                        DetailsPane.Content = new CreditCardItemDetailPage();
                    }
                    Messenger.Default.Send<ShowVaultItemDetailMessage, CreditCardItemDetailViewModel>(
                        new ShowVaultItemDetailMessage(selectedItem));
                    break;
            }
        }

        private void VaultItemListView_OnScrollChanged(object sender, ScrollChangedEventArgs e) {
            UpdatePinnedHeader();
        }

        private void SortBy_OnClick(object sender, RoutedEventArgs e)
        {
            SortByPopup.IsOpen = !SortByPopup.IsOpen;
        }

        /// <summary>
        /// Invoke runs the delegate on the UI thread and waits for it to finish.
        /// </summary>
        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortByPopup.IsOpen = false;
            Application.Current.Dispatcher.Invoke(() => {
                ViewModel.UpdateSort();
            });
        }

        /// <summary>
        /// With no items the header is blanked rather than left showing a stale initial.
        /// </summary>
        private void UpdatePinnedHeader() {
            if (ViewModel.Items.Count == 0) {
                PinnedHeader.Text = "";
                return;
            }

            // Setting the count to zero first makes the final value a change even when the item
            // count is the same as before.
            VaultItemListView.AlternationCount = 0;
            VaultItemListView.AlternationCount = ViewModel.Items.Count;
            // The row under point (5, 5) is the first visible one. If the hit lands on a group
            // header or empty space, no ListViewItem is found and the header keeps its text.
            var element = VisualTreeHelper.HitTest(VaultItemListView, new Point(5, 5));
            var descendent = GetElementFromListView<ListViewItem>(element?.VisualHit, VaultItemListView);

            if (descendent == null) {
                return;
            }

            if (descendent.Content is DisplayDataItem<DisplayVaultItem, VaultItem> dataItem) {
                PinnedHeader.Text = dataItem.DisplayItem.NameInitial;
            }
        }

        /// <summary>
        /// Walks visual parents from the hit element up to, but not including, the list view and
        /// returns the first of type T. Returns null for a null start or when no match is found.
        /// </summary>
        private T GetElementFromListView<T>(DependencyObject topObject, ListView listView)
            where T : DependencyObject {
            if (topObject != null) {
                for (var parent = topObject; parent != null && !parent.Equals(listView);
                    parent = VisualTreeHelper.GetParent(parent)) {
                    var item = parent as T;
                    if (item != null) {
                        return item;
                    }
                }
            }

            return null;
        }

        private void ClearIcon_OnClick(object sender, RoutedEventArgs e) {
            ViewModel.SearchBoxText = "";
        }

        /// <summary>
        /// Escape in the search box clears the text through the view model binding.
        /// </summary>
        private void SearchBox_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            if(e.Key == Key.Escape){
                ViewModel.SearchBoxText = "";
            }
        }

        /// <summary>
        /// Only Left is handled: from inside the list it asks for focus to move left of the search
        /// box.
        /// </summary>
        private void VaultItemListPage_OnKeyUp(object sender, KeyEventArgs e) {
            if (e.Key != Key.Left) {
                return;
            }

            if (VaultItemListView.IsKeyboardFocusWithin) {
                SearchBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            }
        }

        private void VaultItemListView_OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // When focus comes from the window and a row is selected, the selected row's container
            // takes focus; ContainerFromIndex yields null for rows without a generated container,
            // so nothing happens then.
            if (VaultItemListView.SelectedIndex != -1 && e.OldFocus is Window)
            {
                (VaultItemListView.ItemContainerGenerator.ContainerFromIndex(VaultItemListView.SelectedIndex) as ListBoxItem)?
                    .Focus();
            }
            else if (e.OldFocus != null && !(e.NewFocus is ListViewItem))
            {
                // Focus landing on the list itself rather than on a row is sent back to the
                // element that had it, and the event is marked handled.
                Keyboard.Focus(e.OldFocus);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Adds one name-initial group description to the current default view and keeps
        /// virtualization while grouped.
        /// </summary>
        private void EnableGrouping() {
            (CollectionViewSource.GetDefaultView(VaultItemListView.ItemsSource) as CollectionView)?.GroupDescriptions
                .Add(new PropertyGroupDescription(NameInitialPropertyDescription));
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(VaultItemListView, true);
        }

        /// <summary>
        /// Removes every group description and turns off grouped virtualization.
        /// </summary>
        private void DisableGrouping() {
            (CollectionViewSource.GetDefaultView(VaultItemListView.ItemsSource) as CollectionView)?.GroupDescriptions.Clear();
            VirtualizingPanel.SetIsVirtualizingWhenGrouping(VaultItemListView, false);
        }

        private void ImportLoginsButton_Click(object sender, RoutedEventArgs e) {
            ViewModel.HandleImportLogins();
        }
    }
}
