/*
 * Backs a list of vault entries (logins, notes, credit cards) in which each row pairs a display
 * form with its vault item, along with the selection, search and sort state for that list.
 * Changing the query text, type filter or trash flag asks VaultItemInteractor for ranked results,
 * wraps each in a display form and sorts it, then replaces Items and restores the selection by
 * Uuid. While the view model is loaded, change events from the interactor add, remove or update
 * single rows at the position found by binary search, and favicon changes refresh login rows in
 * place. IsEmpty follows Items through CollectionChanged, which is hooked again each time Items is
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using ObroRia.ViewModels.Extensions;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.Comparers;
using ObroRia.Models.VaultItems.Comparers.DisplayDataItem;
using ObroRia.Models.VaultItems.Comparers.DisplayDataItemRanked;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Messages;

namespace ObroRia.ViewModels.Shared
{
    public abstract class VaultItemListViewModelBase : VaultItemViewModelBase
    {
        /// <summary>
        /// Set by UpdateItem to its dateFilledUpdate argument for the length of that update and
        /// always reset to false at its end.
        /// </summary>
        public bool DateFilledUpdateInProgress = false;

        private string _query;
        private VaultItemType _queryType;
        private bool _queryTrashed;
        private VaultItemSortType _sortOrder;

        /// <summary>
        /// The ranked, sorted list behind Items from the last query-driven Sort; GetItemIndex
        /// binary-searches it whenever a query is active.
        /// </summary>
        protected List<DisplayDataItem<DisplayVaultItem, RankedVaultItem>> RankedItems;
        protected ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>> _items;

        protected int _selectedIndex;
        protected int _previousSelectedIndex;

        protected IVaultItemInteractor VaultItemInteractor { get; }
        protected IFaviconService FaviconService { get; }

        /// <summary>
        /// The setter reruns the search only on a real change; Clear and SetSearchQuery write the
        /// field directly to avoid that.
        /// </summary>
        protected string Query
        {
            get => _query;
            set
            {
                if (value != _query)
                {
                    _query = value;
                    UpdateSearchQuery();
                }
            }
        }

        protected VaultItemType QueryType
        {
            get => _queryType;
            set
            {
                if (value != _queryType)
                {
                    _queryType = value;
                    UpdateSearchQuery();
                }
            }
        }

        /// <summary>
        /// Public because the view reads it, so unlike Query and QueryType it also raises
        /// PropertyChanged.
        /// </summary>
        public bool QueryTrashed
        {
            get => _queryTrashed;
            protected set
            {
                if (value != _queryTrashed)
                {
                    _queryTrashed = value;
                    UpdateSearchQuery();
                    RaisePropertyChanged();
                }
            }
        }

        protected VaultItemSortType SortOrder
        {
            get => _sortOrder;
            set
            {
                if (value != _sortOrder)
                {
                    _sortOrder = value;
                    // Changing the order resorts what is shown now instead of querying again,
                    // keeping the selected entry by Uuid. Search results stay in relevance order.
                    if (String.IsNullOrEmpty(Query)) Sort(Items.ToList(), SelectedVaultItem?.Uuid);
                }
            }
        }

        /// <summary>
        /// Each call builds a new list from Items, so later changes to Items do not show up in a
        /// list already returned.
        /// </summary>
        protected List<DisplayVaultItem> DisplayVaultItemList => Items.Select(x => x.DisplayItem).ToList();
        protected List<VaultItem> VaultItemList => Items.Select(x => x.DataItem).ToList();

        public ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>> Items
        {
            get => _items;
            protected set
            {
                if (value == _items) return;
                _items = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The old value is stored before the new one, so HandleVaultItemClick gets both positions;
        /// -1 means no selection and skips that hook.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value == _selectedIndex) return;

                PreviousSelectedIndex = _selectedIndex;
                _selectedIndex = value;
                RaisePropertyChanged();
                RaisePropertyChanged(() => SelectedVaultItem);

                if (_selectedIndex != -1) HandleVaultItemClick(PreviousSelectedIndex, _selectedIndex);
            }
        }

        /// <summary>
        /// Yields null when nothing is selected or the index has run past a list that has since
        /// shrunk, e.g. index 5 with 3 rows.
        /// </summary>
        public VaultItem SelectedVaultItem => SelectedIndex != -1 && SelectedIndex < Items.Count ? Items[SelectedIndex].DataItem : null;

        public int PreviousSelectedIndex
        {
            get => _previousSelectedIndex;
            set
            {
                if (value != _previousSelectedIndex)
                {
                    _previousSelectedIndex = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => PreviousSelectedVaultItem);
                }
            }
        }

        public VaultItem PreviousSelectedVaultItem => PreviousSelectedIndex != -1 
                && PreviousSelectedIndex < Items.Count
            ? Items[PreviousSelectedIndex].DataItem
            : null;

        private bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;
            private set
            {
                if(value == _isEmpty) return;

                _isEmpty = value;
                RaisePropertyChanged();
            }
        }

        private bool _addingItem;
        public bool AddingItem
        {
            get => _addingItem;
            set
            {
                if(_addingItem != value)
                {
                    _addingItem = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string BearFacePalmVideoPath => "Assets/Animations/FacePalmBear/FacePalmBear_White.mp4";

        /// <summary>
        /// Defaults are alphabetical ascending order, an empty query, no type filter, trash hidden
        /// and no selection.
        /// </summary>
        protected VaultItemListViewModelBase(
            INavigationService navigationService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService
        ) : base(
            navigationService,
            vaultService,
            vaultItemService
        )
        {
            VaultItemInteractor = vaultItemInteractor;
            FaviconService = faviconService;

            _sortOrder = VaultItemSortType.AlphabeticalAscending;

            _query = "";
            _queryType = null;
            _queryTrashed = false;

            _selectedIndex = -1;

            // Items is assigned before ViewModelBaseOnPropertyChanged is subscribed, so this first
            // collection's CollectionChanged is hooked by hand on the next lines.
            Items = new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>();
            RankedItems = new List<DisplayDataItem<DisplayVaultItem, RankedVaultItem>>();

            Items.CollectionChanged += Items_CollectionChanged;
            PropertyChanged += ViewModelBaseOnPropertyChanged;
        }

        /// <summary>
        /// Both subscriptions are made on load and removed again on unload, so the list reacts to
        /// vault and favicon changes only while loaded.
        /// </summary>
        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            VaultItemInteractor.VaultItemChanged += VaultItemInteractor_VaultItemChanged;
            FaviconService.FaviconsChanged += FaviconService_FaviconsChanged;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            VaultItemInteractor.VaultItemChanged -= VaultItemInteractor_VaultItemChanged;
            FaviconService.FaviconsChanged -= FaviconService_FaviconsChanged;
        }

        public void HandleImportLogins()
        {
            Messenger.Default.Send(new ShowImportWindowMessage(false));
        }

        /// <summary>
        /// Each replacement of Items means a new collection, so its CollectionChanged is hooked and
        /// IsEmpty recomputed at once; the handler ignores its arguments, so nulls are passed.
        /// </summary>
        private void ViewModelBaseOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!args.PropertyName.Equals(nameof(Items))) return;

            Items.CollectionChanged += Items_CollectionChanged;
            Items_CollectionChanged(null, null);
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateIsEmpty();
        }

        /// <summary>
        /// Writes all three fields without their setters so the search runs once instead of up to
        /// three times; QueryTrashed is raised here because its setter is bypassed.
        /// </summary>
        protected void SetSearchQuery(string query, VaultItemType type, bool trashed)
        {
            _query = query;
            _queryType = type;
            _queryTrashed = trashed;
            RaisePropertyChanged(() => QueryTrashed);
            UpdateSearchQuery();
        }

        protected void SetSearchQuery(VaultItemQuery query)
        {
            SetSearchQuery(query.SearchText, query.FilterType, query.QueryTrashed);
        }

        /// <summary>
        /// Resets the query state without running a search, so Items keeps its rows; Query becomes
        /// null here rather than the empty string set in the constructor.
        /// </summary>
        protected void Clear()
        {
            _query = null;
            _queryType = null;
            _queryTrashed = false;
            VaultItemInteractor.Clear();
        }

        /// <summary>
        /// Items.Clear fires CollectionChanged, which sets IsEmpty to true.
        /// </summary>
        protected void WipeData()
        {
            Items.Clear();
            SelectedIndex = -1;
        }

        /// <summary>
        /// Sorters for the plain list used when no query is active; there is no MostRelevant entry,
        /// so the plain Sort leaves the list unchanged in that order.
        /// </summary>
        protected static readonly Dictionary<VaultItemSortType, IComparer<DisplayDataItem<DisplayVaultItem, VaultItem>>> Comparers
            = new Dictionary<VaultItemSortType, IComparer<DisplayDataItem<DisplayVaultItem, VaultItem>>>
            {
                {
                    VaultItemSortType.AlphabeticalDescending,
                    new DisplayDataAlphabeticalDescendingComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.AlphabeticalAscending,
                    new DisplayDataAlphabeticalAscendingComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.RecentlyAdded,
                    new DisplayDataRecentlyAddedComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.RecentlyFilled,
                    new DisplayDataRecentlyFilledComparer<DisplayVaultItem>()
                }
            };

        /// <summary>
        /// Sorters for ranked search results; MostRelevant is chosen whenever Query is not empty.
        /// </summary>
        protected static readonly Dictionary<VaultItemSortType, IComparer<DisplayDataItem<DisplayVaultItem, RankedVaultItem>>> RankedComparers
            = new Dictionary<VaultItemSortType, IComparer<DisplayDataItem<DisplayVaultItem, RankedVaultItem>>>
            {
                {
                    VaultItemSortType.AlphabeticalDescending,
                    new DisplayDataAlphabeticalDescendingRankedComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.AlphabeticalAscending,
                    new DisplayDataAlphabeticalAscendingRankedComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.RecentlyAdded,
                    new DisplayDataRecentlyAddedRankedComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.RecentlyFilled,
                    new DisplayDataRecentlyFilledRankedComparer<DisplayVaultItem>()
                },
                {
                    VaultItemSortType.MostRelevant,
                    new DisplayDataMostRelevantRankedComparer<DisplayVaultItem>()
                }
            };

        /// <summary>
        /// Placeholder rows with a null vault item, shared by all instances; GetNewItem checks a
        /// lone row against these values so a placeholder survives a re-sort.
        /// </summary>
        protected static readonly Dictionary<MenuItemType, DisplayDataItem<DisplayVaultItem, VaultItem>> NEW_ITEMS
            = new Dictionary<MenuItemType, DisplayDataItem<DisplayVaultItem, VaultItem>>
            {
                {
                    MenuItemType.NewLogin,
                    new DisplayDataItem<DisplayVaultItem, VaultItem>(
                        new DisplayLoginItem("New Login", "", "white", "N", "Assets/Images/NewLogin.png"),
                        null)
                },
                {
                    MenuItemType.NewNote,
                    new DisplayDataItem<DisplayVaultItem, VaultItem>(new DisplayNoteItem("New Note", ""), null)
                },
                {
                    MenuItemType.NewCreditCard,
                    new DisplayDataItem<DisplayVaultItem, VaultItem>(
                        new DisplayCreditCardItem("New Credit Card", "", ""),
                        null)
                }
            };

        /// <summary>
        /// Picks the overload by the item's runtime type; any other type gets a null display item.
        /// </summary>
        protected DisplayVaultItem MakeDisplayable(VaultItem v)
        {
            switch (v)
            {
                case LoginItem l: return MakeDisplayable(l);
                case NoteItem n: return MakeDisplayable(n);
                case CreditCardItem c: return MakeDisplayable(c);
            }

            return null;
        }

        /// <summary>
        /// The placeholder colour comes from KeyGenerator, the placeholder text from the metadata
        /// name and the icon path from the website; UpdateFavicons rebuilds this when that path
        /// changes.
        /// </summary>
        protected DisplayLoginItem MakeDisplayable(LoginItem l)
        {
            var randomColour = FaviconService.GetPlaceholderColourHex(l.KeyGenerator);
            var placeholderText = FaviconService.GetPlaceholderText(l.LoginMetadata.Name);
            var faviconFilePath = FaviconService.GetFaviconFilePath(l.LoginMetadata.Website);

            return new DisplayLoginItem(l.Name, l.Detail, randomColour, placeholderText, faviconFilePath);
        }

        protected DisplayNoteItem MakeDisplayable(NoteItem n)
        {
            return new DisplayNoteItem(n.Name, n.NoteMetadata.Hint);
        }

        protected DisplayCreditCardItem MakeDisplayable(CreditCardItem c)
        {
            return new DisplayCreditCardItem(c.Name, c.Detail, c.CreditCardMetadata.CardTypeName);
        }

        protected void ClearSelection()
        {
            SelectedIndex = -1;
        }

        protected virtual void HandleVaultItemClick(int oldIndex, int index)
        {
        }

        /// <summary>
        /// The item is wrapped like a list row so GetItemIndex can find its sorted position; a
        /// negative result means it is not in the list.
        /// </summary>
        protected void SelectVaultItem(VaultItem v)
        {
            if (v == null)
            {
                SelectedIndex = -1;
                return;
            }

            var item = new DisplayDataItem<DisplayVaultItem, VaultItem>(MakeDisplayable(v), v);
            var newIndex = GetItemIndex(item);
            if (newIndex >= 0 && newIndex != SelectedIndex)
                SelectedIndex = newIndex;
            else
            {
                RaisePropertyChanged(() => SelectedIndex);
                RaisePropertyChanged(() => SelectedVaultItem);
            }
        }

        /// <summary>
        /// A non-empty query outside the trash switches the menu to search results. The type filter
        /// is passed only when there is no search text, so text search covers every type. The
        /// selection is taken before Sort replaces Items so it can be restored by Uuid.
        /// </summary>
        private void UpdateSearchQuery()
        {
            var hasQuery = !string.IsNullOrEmpty(Query);
            if (hasQuery && !QueryTrashed)
            {
                Messenger.Default.Send(new ShowMenuItemMessage(MenuItemType.SearchResults));
            }

            var origSelectedItem = SelectedVaultItem;
            var rankedVaultItems = CreateUnsortedList(VaultItemInteractor.SetQuery(Query,
                hasQuery ? null : QueryType, QueryTrashed));

            Sort(rankedVaultItems, origSelectedItem?.Uuid);
        }

        /// <summary>
        /// Keeps the interactor's order; Sort orders the list afterwards.
        /// </summary>
        private List<DisplayDataItem<DisplayVaultItem, RankedVaultItem>> CreateUnsortedList(
            List<RankedVaultItem> list)
        {
            return list.Select(
                x => new DisplayDataItem<DisplayVaultItem, RankedVaultItem>(MakeDisplayable(x.Item), x))
                .ToList();
        }

        /// <summary>
        /// Uses MostRelevant while a query is active and SortOrder otherwise. The sorted list is
        /// kept as RankedItems for later binary searches, and Items is rebuilt from the unwrapped
        /// vault items.
        /// </summary>
        private void Sort(
            List<DisplayDataItem<DisplayVaultItem, RankedVaultItem>> rankedVaultItems,
            string selectedUuid = null)
        {
            var order = String.IsNullOrEmpty(Query) ? SortOrder : VaultItemSortType.MostRelevant;
            if (!RankedComparers.ContainsKey(order)) return;

            rankedVaultItems.Sort(RankedComparers[order]);
            RankedItems = rankedVaultItems;

            // Read before Items is replaced, since GetNewItem inspects the current collection.
            var newItem = GetNewItem();
            Items = new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>(
                rankedVaultItems.Select(v => new DisplayDataItem<DisplayVaultItem, VaultItem>(v.DisplayItem, v.DataItem.Item)));

            SelectSortedItem(newItem,
                () => rankedVaultItems.FindIndex(
                    i => selectedUuid == i.DataItem?.Item.Uuid));
        }

        /// <summary>
        /// Sorts rows already in the list by SortOrder alone, used when the order changes with no
        /// query.
        /// </summary>
        private void Sort(List<DisplayDataItem<DisplayVaultItem, VaultItem>> vaultItems, string selectedUuid = null)
        {
            if (!Comparers.ContainsKey(SortOrder)) return;

            vaultItems.Sort(Comparers[SortOrder]);

            var newItem = GetNewItem();
            Items = new ObservableCollection<DisplayDataItem<DisplayVaultItem, VaultItem>>(vaultItems);

            SelectSortedItem(newItem,
                () => vaultItems.FindIndex(
                    i => selectedUuid == i.DataItem?.Uuid));
        }

        /// <summary>
        /// Returns a placeholder only when it is the sole row in Items, e.g. a single New Note row;
        /// otherwise null.
        /// </summary>
        private DisplayDataItem<DisplayVaultItem, VaultItem> GetNewItem()
        {
            DisplayDataItem<DisplayVaultItem, VaultItem> newItem = null;

            if(Items.Count == 1 && NEW_ITEMS.ContainsValue(Items.FirstOrDefault()))
            {
                newItem = Items.FirstOrDefault();
            }

            return newItem;
        }

        /// <summary>
        /// A carried-over placeholder goes back to the top and is selected; only otherwise is
        /// getIndex run to find the earlier selection, with any negative result becoming -1.
        /// </summary>
        private void SelectSortedItem(DisplayDataItem<DisplayVaultItem, VaultItem> newItem, Func<int> getIndex)
        {
            if (newItem != null)
            {
                Items.Insert(0, newItem);
                SelectedIndex = 0;
            }
            else
            {
                var index = getIndex();
                SelectedIndex = index >= 0 ? index : -1;
            }
        }

        /// <summary>
        /// quietly stops GetItemIndex from rerunning the search; the Create event passes false, so
        /// with a query active the new item comes in through the rerun search.
        /// </summary>
        private int AddItem(VaultItem v, bool quietly)
        {
            var item = new DisplayDataItem<DisplayVaultItem, VaultItem>(MakeDisplayable(v), v);

            var index = GetItemIndex(item, quietly);
            // A negative result is taken as the bitwise complement of the insertion point, as with
            // List.BinarySearch: -3 becomes 2.
            if(index < 0) index = ~index;

            var currentItem = Items?.ElementAtOrDefault(index);
            // A row with the same Uuid at that position is replaced in place, which is how an
            // updated item can take over its old row.
            if (currentItem?.DataItem?.Uuid == v?.Uuid)
            {
                Items[index] = item;
                return index;
            }
            else if(index >= 0 && index < Items.Count)
            {
                Items.Insert(index, item);
                return index;
            }
            else if(index == Items.Count)
            {
                Items.Add(item);
                return index;
            }

            return -1;
        }

        /// <summary>
        /// With a query or the MostRelevant order, the position is looked up in RankedItems by
        /// ItemUuid with the MostRelevant sorter, after a fresh search unless quietly is set;
        /// otherwise Items is searched with the SortOrder sorter.
        /// </summary>
        private int GetItemIndex(DisplayDataItem<DisplayVaultItem, VaultItem> item, bool quietly = false)
        {
            if (!String.IsNullOrEmpty(Query) || SortOrder == VaultItemSortType.MostRelevant)
            {
                if (!quietly) UpdateSearchQuery();
                var rankedItem = RankedItems.FirstOrDefault(ddi => ddi.DataItem.Item.ItemUuid == item.DataItem.ItemUuid);
                return RankedItems.BinarySearch(rankedItem, RankedComparers[VaultItemSortType.MostRelevant]);
            }

            return Items.BinarySearch(item, Comparers[SortOrder]);
        }

        /// <summary>
        /// The row is matched by Uuid, but the removal position comes from GetItemIndex's sorted
        /// search, which reruns the search first when a query is active.
        /// </summary>
        private int RemoveItem(VaultItem v)
        {
            var item = Items.FirstOrDefault(i => i?.DataItem?.Uuid == v?.Uuid);

            var index = item == null ? -1 : GetItemIndex(item);

            if (index >= 0 && index < Items.Count)
            {
                Items.RemoveAt(index);

                // If the selection is -1 at this point and rows remain, the row now at that
                // position is selected, or the one before it if the last row went: removing index
                // 2 of 3 selects 1.
                if (SelectedIndex == -1 && Items.Count > 0)
                {
                    SelectedIndex = index < Items.Count ? index : index - 1;
                }
                return index;
            }

            return -1;
        }

        private void UpdateItem(VaultItem oldItem, VaultItem newItem, bool dateFilledUpdate)
        {
            DateFilledUpdateInProgress = dateFilledUpdate;
            // Both checks use the old item's Uuid and run before AddItem changes the list.
            var updatingSelectedItem = SelectedVaultItem?.Uuid == oldItem.Uuid;

            var oldDisplayItem = Items.FirstOrDefault(i => i?.DataItem?.Uuid == oldItem?.Uuid);

            // Added quietly so a query is not rerun in the middle of the update.
            var newIndex = AddItem(newItem, true);

            if (updatingSelectedItem) SelectedIndex = newIndex;
            // The old row is looked up again after the add; if AddItem replaced it in place it is
            // no longer found and nothing is removed.
            var oldIndex = oldDisplayItem == null ? -1 : Items.IndexOf(oldDisplayItem);
            if (oldIndex >= 0) Items.RemoveAt(oldIndex);
            // Removing a row ahead of the new one shifts it down by one: old at 1, new added at 4,
            // so the selection moves to 3.
            if (updatingSelectedItem && oldIndex >= 0 && oldIndex < newIndex) SelectedIndex = newIndex - 1;
            DateFilledUpdateInProgress = false;
        }

        /// <summary>
        /// A row's display form is rebuilt only when the service now gives a different icon path
        /// for its website.
        /// </summary>
        private void UpdateFavicons()
        {
            foreach (var item in Items)
            {
                if (!(item.DataItem is LoginItem l)) continue;

                if (item.DisplayItem is DisplayLoginItem displayItem && FaviconService.GetFaviconFilePath(l.LoginMetadata.Website) != displayItem.FaviconFilePath)
                {
                    item.DisplayItem = MakeDisplayable(l);
                }
            }

            // Swapping DisplayItem on a row does not change the collection, so Items is raised so
            // the view refreshes those rows.
            RaisePropertyChanged(() => Items);
        }

        /// <summary>
        /// AddingItem is true only while a created item is being added. A full change clears the
        /// list and selection, a finished sync reruns the current search, and other change types
        /// are ignored.
        /// </summary>
        private void VaultItemInteractor_VaultItemChanged(object sender, VaultItemChangedEventArgs e)
        {
            switch (e.Type)
            {
                case VaultItemChangeType.Create:
                    AddingItem = true;
                    AddItem(e.Item, false);
                    AddingItem = false;
                    break;
                case VaultItemChangeType.Delete:
                    RemoveItem(e.Item);
                    break;
                case VaultItemChangeType.Update:
                    UpdateItem(e.OldItem, e.Item, false);
                    break;
                case VaultItemChangeType.DateFilledUpdate:
                    UpdateItem(e.OldItem, e.Item, true);
                    break;
                case VaultItemChangeType.All:
                    WipeData();
                    break;
                case VaultItemChangeType.SyncComplete:
                    UpdateSearchQuery();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The refresh goes through RunOnMainThread, which keeps changes to the view-bound Items on
        /// the main thread.
        /// </summary>
        private void FaviconService_FaviconsChanged(object sender, EventArgs e)
        {
            RunOnMainThread(UpdateFavicons);
        }

        /// <summary>
        /// Called on every collection change and after each replacement of Items.
        /// </summary>
        protected void UpdateIsEmpty()
        {
            IsEmpty = Items.Count == 0;
        }
    }
}
