/*
 * Widget main page: a searchable vault item list plus a one-entry menu that leads to the password
 * generator. OnNavigatedTo turns the navigation parameter into a search query. Clicking a list
 * item sends a fill message for credit cards and for logins with a valid URL; otherwise it
 * navigates to a detail page. The Query string set by the search also feeds
 * CreateFillLoginItemMessage, which picks the matched host, and is passed on to the password
 * generator.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Models.Control;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.VaultItems.NoteItem;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.DisplayModels;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;
using System;
using ObroRia.Common;

namespace ObroRia.ViewModels.Widget
{
    public class MainPageViewModel : VaultItemListViewModelBase
    {
        private ObservableCollection<MenuItem> _menuItems;

        private MenuItem _selectedMenuItem;

        private RelayCommand<DisplayDataItem<DisplayVaultItem, VaultItem>> _showDetailCommand;

        /// <summary>
        /// Used to validate URLs, to match a login against the queried hosts and to look up a
        /// whitelist group.
        /// </summary>
        private IHostResolverService HostResolver { get; }

        public ObservableCollection<MenuItem> MenuItems
        {
            get { return _menuItems; }
            private set
            {
                if (value != _menuItems)
                {
                    _menuItems = value;
                    RaisePropertyChanged();
                }
            }
        }

        public MenuItem SelectedMenuItem
        {
            get { return _selectedMenuItem; }
            set
            {
                // Selecting a menu entry acts as a click. HandleMenuItemClick then sets this back
                // to null, which re-enters the setter but stops at the null check, so the same
                // entry can be picked again.
                if (value != _selectedMenuItem)
                {
                    _selectedMenuItem = value;
                    RaisePropertyChanged();

                    if (_selectedMenuItem != null)
                    {
                        HandleMenuItemClick(_selectedMenuItem);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first access; runs the info-button handler for a list row.
        /// </summary>
        public RelayCommand<DisplayDataItem<DisplayVaultItem, VaultItem>> ShowDetailCommand =>
            _showDetailCommand ??
            (_showDetailCommand = new RelayCommand<DisplayDataItem<DisplayVaultItem, VaultItem>>(HandleInfoButtonClick));

        public MainPageViewModel(
            IVaultService vaultService,
            INavigationService navigationService,
            IVaultItemInteractor vaultItemInteractor,
            IFaviconService faviconService,
            IHostResolverService hostResolver,
            IVaultItemService vaultItemService
            ) : base(
                navigationService,
                vaultService,
                vaultItemService,
                vaultItemInteractor,
                faviconService)
        {
            HostResolver = hostResolver;

            // Starts with only the password generator entry; card searches remove it.
            MenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.PasswordGenerator, Strings.PasswordGenerator)
            };
        }

        protected override void OnNavigatedTo(object param)
        {
            base.OnNavigatedTo(param);

            // Case order matters: the card filter case must come before the general query case. A
            // card query is rebuilt with empty search text, keeping its filter and trashed flag,
            // and the menu is emptied. A plain string is taken as a host and searches login items.
            // Any other parameter sets no query.
            switch (param)
            {
                case VaultItemQuery query when query.FilterType == VaultItemType.CreditCardItem:
                    query = new VaultItemQuery("", query.FilterType, query.QueryTrashed);
                    MenuItems.Clear();
                    SetSearchQuery(query);
                    break;
                case VaultItemQuery query:
                    SetSearchQuery(query);
                    break;
                case string host:
                    SetSearchQuery(host, VaultItemType.LoginItem, false);
                    break;
            }
        }

        private FillLoginItemMessage CreateFillLoginItemMessage(LoginItem login)
        {
            // Without a query the message carries only the login. Otherwise Query is split on
            // commas and only entries the resolver accepts as URLs are kept; the host the login
            // matches among them, and that host's whitelist group, go into the message.
            if (string.IsNullOrEmpty(Query))
            {
                return new FillLoginItemMessage(login);
            }
            var queries = Query
                .Split(',')
                .Where(q => HostResolver.IsValidUrl(q))
                .ToList();
            var matchingHost = login.GetMatchingHost(queries, (a, b) => HostResolver.MatchesHost(a, b));
            var whitelistGroup = HostResolver.GetWhitelistGroup(matchingHost);
            return new FillLoginItemMessage(login, matchingHost, whitelistGroup);
        }

        protected override void HandleVaultItemClick(int oldIndex, int index)
        {
            var item = Items[index].DataItem;

            // An item with no content opens in the partial detail view instead of being filled,
            // and returns early after clearing the selection.
            if (item.Content == null)
            {
                Navigate<PartialItemDetailViewModel>(item);
                ClearSelection();
                return;
            }

            switch (item)
            {
                // A login is filled only if its website or login URL is valid; its date-filled
                // update runs before the fill message is sent. Other logins open their detail
                // page.
                case LoginItem login when
                    HostResolver.IsValidUrl(login.LoginMetadata.Website) ||
                    HostResolver.IsValidUrl(login.LoginMetadata.LoginUrl):
                    UpdateLoginItemDateFilledChange(login);
                    MessengerInstance.Send(CreateFillLoginItemMessage(login));
                    break;
                case LoginItem login:
                    Navigate<LoginItemDetailViewModel>(login);
                    break;
                // Cards are always filled, with false passed to the fill message; notes and other
                // types do nothing here apart from clearing the selection.
                case CreditCardItem creditCard:
                    UpdateCreditCardDateFilledChange(creditCard);
                    MessengerInstance.Send(new FillVaultItemMessage(item, false));
                    break;
            }

            ClearSelection();
        }

        private void HandleInfoButtonClick(DisplayDataItem<DisplayVaultItem, VaultItem> item)
        {
            HandleInfoButtonClick(item.DataItem);
        }

        /// <summary>
        /// Opens the type-specific detail page; item types other than these three do nothing.
        /// </summary>
        private void HandleInfoButtonClick(VaultItem item)
        {
            switch (item)
            {
                case LoginItem login:
                    Navigate<LoginItemDetailViewModel>(login);
                    break;
                case NoteItem note:
                    Navigate<NoteItemDetailViewModel>(note);
                    break;
                case CreditCardItem creditCard:
                    Navigate<CreditCardItemDetailViewModel>(creditCard);
                    break;
            }
        }

        private void HandleMenuItemClick(MenuItem item)
        {
            if (item.Type == MenuItemType.PasswordGenerator)
            {
                // The current query is handed to the generator page, then the menu selection is
                // reset.
                Navigate<PasswordGeneratorViewModel>(Query);
                SelectedMenuItem = null;
            }
        }

    }
}
