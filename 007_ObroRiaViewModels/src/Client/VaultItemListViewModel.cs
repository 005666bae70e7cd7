using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.Services;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.Comparers;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The client's item list: search, the menu's type or trash filter, sorting, adding a new item
    /// and the actions on several selected items.
    /// </summary>
    public class VaultItemListViewModel : VaultItemListViewModelBase
    {
        private bool _isLoading;
        private bool _isAddNewPopupOpen;
        private bool _isSelectionModifiable;
        private int _sortByIndex;
        private MenuItem _addNewSelectedItem;
        private RelayCommand<MenuItemType> _addNewVaultItemCommand;
        private RelayCommand _reloadCommand;
        private RelayCommand<IList> _trashItemsCommand;
        private RelayCommand<IList> _restoreItemsCommand;
        private RelayCommand<IList> _permanentlyDeleteItemsCommand;

        public ObservableCollection<MenuItem> AddNewVaultItemOptions { get; } = new ObservableCollection<MenuItem>
        {
            new MenuItem(MenuItemType.NewLogin, "Login"),
            new MenuItem(MenuItemType.NewNote, "Secure Note"),
            new MenuItem(MenuItemType.NewCreditCard, "Credit Card")
        };

        public ObservableCollection<ListSortingService> ListSortCollection { get; } = new ObservableCollection<ListSortingService>
        {
            new ListSortingService(Strings.A_Z, VaultItemSortType.AlphabeticalAscending),
            new ListSortingService(Strings.Z_A, VaultItemSortType.AlphabeticalDescending),
            new ListSortingService("Recently added", VaultItemSortType.RecentlyAdded),
            new ListSortingService("Recently used", VaultItemSortType.RecentlyFilled)
        };

        /// <summary>
        /// The index in ListSortCollection of the order the list is sorted by.
        /// </summary>
        public int SortByIndex
        {
            get => _sortByIndex;
            set
            {
                if (value != _sortByIndex && value >= 0 && value < ListSortCollection.Count)
                {
                    _sortByIndex = value;
                    SortOrder = ListSortCollection[value].Type;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ShowHeaders);
                }
            }
        }

        public string SearchBoxText
        {
            get => Query;
            set
            {
                if (value != Query)
                {
                    Query = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ShowHeaders);
                }
            }
        }

        /// <summary>
        /// Items are grouped under their initials only in an alphabetical list without search.
        /// </summary>
        public bool ShowHeaders => string.IsNullOrEmpty(Query)
            && (SortOrder == VaultItemSortType.AlphabeticalAscending || SortOrder == VaultItemSortType.AlphabeticalDescending);

        public bool NotInTrash => !QueryTrashed;

        public bool IsLoading
        {
            get => _isLoading;
            private set
            {
                if (value != _isLoading)
                {
                    _isLoading = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool IsAddNewPopupOpen
        {
            get => _isAddNewPopupOpen;
            set
            {
                if (value != _isAddNewPopupOpen)
                {
                    _isAddNewPopupOpen = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The chosen entry of the add-new menu; setting one starts that item on the page.
        /// </summary>
        public MenuItem AddNewSelectedItem
        {
            get => _addNewSelectedItem;
            set
            {
                if (value != _addNewSelectedItem)
                {
                    _addNewSelectedItem = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// False when the selection holds a new item that is not saved yet.
        /// </summary>
        public bool IsSelectionModifiable
        {
            get => _isSelectionModifiable;
            private set
            {
                if (value != _isSelectionModifiable)
                {
                    _isSelectionModifiable = value;
                    RaisePropertyChanged();
                }
            }
        }

        public RelayCommand<MenuItemType> AddNewVaultItemCommand =>
            _addNewVaultItemCommand ?? (_addNewVaultItemCommand = new RelayCommand<MenuItemType>(AddNewVaultItem));

        public RelayCommand ReloadCommand => _reloadCommand ?? (_reloadCommand = new RelayCommand(Reload));

        public RelayCommand<IList> TrashItemsCommand =>
            _trashItemsCommand ?? (_trashItemsCommand = new RelayCommand<IList>(items => VaultService.BulkTrashVaultItem(GetVaultItems(items))));

        public RelayCommand<IList> RestoreItemsCommand =>
            _restoreItemsCommand ?? (_restoreItemsCommand = new RelayCommand<IList>(items => VaultService.BulkRestoreVaultItem(GetVaultItems(items))));

        public RelayCommand<IList> PermanentlyDeleteItemsCommand =>
            _permanentlyDeleteItemsCommand ?? (_permanentlyDeleteItemsCommand = new RelayCommand<IList>(PermanentlyDeleteItems));

        public VaultItemListViewModel(INavigationService navigationService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IPersistenceService persistenceService)
            : base(navigationService, vaultService, vaultItemService, vaultItemInteractor, faviconService)
        {
            MessengerInstance.Register<SetVaultItemFilterMessage>(this, m => SetSearchQuery(Query ?? "", m.Filter.type, m.Filter.trashed));
            MessengerInstance.Register<SelectVaultItemMessage>(this, HandleSelectVaultItemMessage);
            MessengerInstance.Register<AddNewVaultItemMessage>(this,
                m => AddNewSelectedItem = AddNewVaultItemOptions.FirstOrDefault(o => o.Type == m.Type));
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(QueryTrashed))
                {
                    RaisePropertyChanged(() => NotInTrash);
                }
            };
        }

        public void UpdateIsSelectionModifiable(IList selectedItems)
        {
            IsSelectionModifiable = selectedItems.Count > 0 && GetVaultItems(selectedItems).Count == selectedItems.Count;
        }

        /// <summary>
        /// Puts the new item's placeholder row on top and selects it; the page shows the empty
        /// detail form itself, which is why the selection is made while AddingItem is set.
        /// </summary>
        private void AddNewVaultItem(MenuItemType type)
        {
            if (!NEW_ITEMS.TryGetValue(type, out var placeholder))
            {
                return;
            }

            IsAddNewPopupOpen = false;
            AddingItem = true;
            RemovePlaceholders();
            Items.Insert(0, placeholder);
            SelectedIndex = 0;
            AddingItem = false;
        }

        private void Reload()
        {
            IsLoading = true;
            SetSearchQuery(Query ?? "", QueryType, QueryTrashed);
            IsLoading = false;
        }

        /// <summary>
        /// A saved or cancelled item replaces the placeholder row of a new item.
        /// </summary>
        private void HandleSelectVaultItemMessage(SelectVaultItemMessage m)
        {
            RemovePlaceholders();
            SelectVaultItem(m.Item);
        }

        private void RemovePlaceholders()
        {
            foreach (var placeholder in NEW_ITEMS.Values)
            {
                Items.Remove(placeholder);
            }
        }

        private void PermanentlyDeleteItems(IList selectedItems)
        {
            var items = GetVaultItems(selectedItems);
            if (items.Count == 0)
            {
                return;
            }

            MessengerInstance.Send(new PermanentDeleteMessage(items[0], () => VaultService.BulkDeleteVaultItem(items), items.Count));
        }

        private static List<VaultItem> GetVaultItems(IList selectedItems)
        {
            return selectedItems.OfType<DisplayDataItem<DisplayVaultItem, VaultItem>>()
                .Select(i => i.DataItem)
                .Where(i => i != null)
                .ToList();
        }
    }
}
