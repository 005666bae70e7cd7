/*
 * Holds the list of items found by a browser or CSV import and lets the user choose which to save
 * into the vault. Items arrive through OnNavigatedTo, which calls AddItems. AddItems selects each
 * item, notes which browsers supplied items, watches for duplicates and re-applies the current
 * sort. Selection state is kept in step through the view model's own PropertyChanged handler. That
 * handler recomputes SelectAll when SelectedCount changes and reselects a browser's items when its
 * show flag flips. AddToObroRiaAsync bulk-saves the selected items, then runs the achievement
 * unlock, which also carries the onboarding navigation when ShowSkipMessage is set.
 */
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Models.Client;
using ObroRia.Models.Import;
using ObroRia.Models.Import.Comparers;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ObroRia.ViewModels.Client.Onboarding;
using ListSortDirection = ObroRia.Models.Client.ListSortDirection;

namespace ObroRia.ViewModels.Client.Settings.Import
{
    public class SettingsImportViewModel : NavigationViewModel
    {
        #region Properties

        protected IImportService ImportService { get; }
        protected IVaultService VaultService { get; }
        protected IVaultItemService VaultItemService { get; }
        protected IAchievementService AchievementService { get; }
        protected ICreditCardService CreditCardService { get; }

        protected IHivemindService HivemindService { get; }

        /// <summary>
        /// Holds the keys seen so far, each built as "PrimaryField-SecondaryField". It is set to
        /// null after the first duplicate is found, which stops further checks.
        /// </summary>
        private HashSet<string> _duplicateHashSet;

        protected bool IgnoreCheckmarkChange;

        /// <summary>
        /// The sort is stored so that AddItems can reapply the last user choice when more items
        /// come in.
        /// </summary>
        private ImportComparer.SortProperty _sortProperty;
        public ImportComparer.SortProperty SortProperty
        {
            get => _sortProperty;
            private set => _sortProperty = value;
        }

        private ListSortDirection _sortDirection;
        public ListSortDirection SortDirection
        {
            get => _sortDirection;
            private set => _sortDirection = value;
        }

        private bool _selectAll = true;

        private System.Collections.ObjectModel.ObservableCollection<ImportItem> _displayItems;
        public System.Collections.ObjectModel.ObservableCollection<ImportItem> DisplayItems
        {
            get => _displayItems;
            set
            {
                if (value == _displayItems) return;
                _displayItems = value;
                RaisePropertyChanged(nameof(DisplayItems));
            }
        }

        private int _selectedCount;

        /// <summary>
        /// Example: 0 gives the resource string, 1 gives "Import 1 Item", and 3 gives "Import 3
        /// Items".
        /// </summary>
        public string AddItemsLabel
        {
            get
            {
                return SelectedCount == 0 ? Resources.Strings.AddToObroRia : $"Import {SelectedCount} Item" + (SelectedCount > 1 ? "s" : "");
            }
        }

        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                if (value == _selectedCount) return;
                _selectedCount = value;
                RaisePropertyChanged(nameof(SelectedCount));
                // The label depends on the count, so it is refreshed here; SelectedCount is its
                // only input.
                RaisePropertyChanged(nameof(AddItemsLabel));
            }
        }

        public bool SelectAll
        {
            get => _selectAll;
            set
            {
                if (value == _selectAll) return;
                _selectAll = value;
                RaisePropertyChanged(nameof(SelectAll));
            }
        }

        private bool _showBrowserError;

        public bool ShowBrowserError
        {
            get => _showBrowserError;
            set
            {
                if (value == _showBrowserError) return;
                _showBrowserError = value;
                RaisePropertyChanged(nameof(ShowBrowserError));
            }
        }

        private bool _duplicates;

        public bool Duplicates
        {
            get => _duplicates;
            set
            {
                if (value == _duplicates) return;
                _duplicates = value;
                RaisePropertyChanged(nameof(Duplicates));
            }
        }

        private bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (value == _isLoading) return;
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
                // AllowCSVImports depends on this flag, so it must be re-raised whenever the flag
                // changes.
                RaisePropertyChanged(nameof(AllowCSVImports));
            }
        }

        private bool _isInvalidFile;
        public bool IsInvalidFile
        {
            get => _isInvalidFile;
            set
            {
                if(value == _isInvalidFile) return;
                _isInvalidFile = value;
                RaisePropertyChanged(nameof(IsInvalidFile));
                RaisePropertyChanged(nameof(AllowCSVImports));
            }
        }

        private bool _loginsSearched;

        public bool LoginsSearched
        {
            get => _loginsSearched;
            set
            {
                if (value == _loginsSearched) return;
                _loginsSearched = value;
                RaisePropertyChanged(nameof(LoginsSearched));
            }
        }

        private bool _showSkipMessage;

        public bool ShowSkipMessage
        {
            get => _showSkipMessage;
            set
            {
                if (value == _showSkipMessage) return;
                _showSkipMessage = value;
                RaisePropertyChanged(nameof(ShowSkipMessage));
            }
        }

        private bool _chromeImportAvailable;

        /// <summary>
        /// True when at least two browsers supplied items. Without Chrome, both Firefox and Edge
        /// are needed; with Chrome, either one of them is enough.
        /// </summary>
        public bool MultiBrowserImport => !ChromeImportAvailable
            ? FirefoxImportAvailable && EdgeImportAvailable
            : FirefoxImportAvailable || EdgeImportAvailable;

        public bool ChromeImportAvailable
        {
            get => _chromeImportAvailable;
            set
            {
                if (value == _chromeImportAvailable) return;
                _chromeImportAvailable = value;
                RaisePropertyChanged(nameof(ChromeImportAvailable));
                RaisePropertyChanged(nameof(MultiBrowserImport));
            }
        }

        private bool _firefoxImportAvailable;

        public bool FirefoxImportAvailable
        {
            get => _firefoxImportAvailable;
            set
            {
                if (value == _firefoxImportAvailable) return;
                _firefoxImportAvailable = value;
                RaisePropertyChanged(nameof(FirefoxImportAvailable));
                RaisePropertyChanged(nameof(MultiBrowserImport));
            }
        }

        private bool _edgeImportAvailable;

        public bool EdgeImportAvailable
        {
            get => _edgeImportAvailable;
            set
            {
                if (value == _edgeImportAvailable) return;
                _edgeImportAvailable = value;
                RaisePropertyChanged(nameof(EdgeImportAvailable));
                RaisePropertyChanged(nameof(MultiBrowserImport));
            }
        }

        private bool _showChromeImports = true;

        public bool ShowChromeImports
        {
            get => _showChromeImports;
            set
            {
                if (value == _showChromeImports) return;
                _showChromeImports = value;
                RaisePropertyChanged(nameof(ShowChromeImports));
            }
        }

        private bool _showFirefoxImports = true;

        public bool ShowFirefoxImports
        {
            get => _showFirefoxImports;
            set
            {
                if (value == _showFirefoxImports) return;
                _showFirefoxImports = value;
                RaisePropertyChanged(nameof(ShowFirefoxImports));
            }
        }

        private bool _showEdgeImports = true;

        public bool ShowEdgeImports
        {
            get => _showEdgeImports;
            set
            {
                if (value == _showEdgeImports) return;
                _showEdgeImports = value;
                RaisePropertyChanged(nameof(ShowEdgeImports));
            }
        }

        public string BearFacePalmVideoPath => "Assets/Animations/FacePalmBear/FacePalmBear_Grey.mp4";

        /// <summary>
        /// CSV input is blocked while a save or load is running and after a file has been rejected,
        /// until TryAgain clears it.
        /// </summary>
        public bool AllowCSVImports => !IsInvalidFile && !IsLoading;

        protected string SplashScreen
        {
           // Gives the full type name of the screen that started the flow: the onboarding import
           // screen in onboarding mode, otherwise the settings splash screen.
           get=> ShowSkipMessage ? typeof(OnboardingImportViewModel).FullName : typeof(SettingsImportSplashViewModel).FullName;
        }

        public readonly int NOTES_PREVIEW_MAX_LENGTH = 140;

        #endregion

        #region Constructor

        public SettingsImportViewModel(INavigationService navigationService,
            IImportService importService,
            IVaultService vaultService,
            IVaultItemService vaultItemService,
            IAchievementService achievementService,
            ICreditCardService creditCardService,
            IHivemindService hivemindService)
            : base(navigationService)
        {
            ImportService = importService;
            VaultService = vaultService;
            VaultItemService = vaultItemService;
            AchievementService = achievementService;
            CreditCardService = creditCardService;
            HivemindService = hivemindService;
            DisplayItems = new System.Collections.ObjectModel.ObservableCollection<ImportItem>();
            _duplicateHashSet = new HashSet<string>();
            SortProperty = ImportComparer.SortProperty.None;
            SortDirection = ListSortDirection.Default;

            // The view model listens to its own change events, so setting SelectedCount or a
            // Show*Imports flag triggers the follow-up updates in OnPropertyChanged.
            PropertyChanged += OnPropertyChanged;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every added item starts selected, and the count is raised once per item. Item sources
        /// "Chrome", "Firefox" and "Edge" turn on the matching availability flags; any other source
        /// is ignored.
        /// </summary>
        public void AddItems(List<ImportItem> items)
        {
            foreach (ImportItem item in items)
            {
                item.IsSelected = true;
                // The count is raised before the item is added, so OnPropertyChanged sees one
                // fewer item than the count and sets SelectAll to false. For example, the first
                // item gives count 1 against 0 items. This is why SelectAll is set back to true
                // after the loop.
                ++SelectedCount;
                DisplayItems.Add(item);
                switch (item.Source)
                {
                    case "Chrome":
                        ChromeImportAvailable = true;
                        break;
                    case "Firefox":
                        FirefoxImportAvailable = true;
                        break;
                    case "Edge":
                        EdgeImportAvailable = true;
                        break;
                }

                // Once one duplicate is found, the rest of the items skip the key check entirely.
                if (Duplicates || _duplicateHashSet == null) continue;
                string key = item.PrimaryField + "-" + item.SecondaryField;
                if (_duplicateHashSet.Contains(key))
                {
                    Duplicates = true;
                    _duplicateHashSet = null;
                }
                else
                {
                    _duplicateHashSet.Add(key);
                }
            }
            SelectAll = true;
            // The whole list is sorted again with the stored property and direction, which
            // replaces DisplayItems with a new collection.
            Sort(SortProperty, SortDirection);
        }

        /// <summary>
        /// Sets the selection of all items from one browser to the flag's value. It then recounts
        /// the selection from the items.
        /// </summary>
        private void RefreshFilters(string browserName, bool showItem)
        {
            foreach (ImportItem item in DisplayItems)
            {
                if (item.Source == browserName)
                {
                    item.IsSelected = showItem;
                }
            }

            SelectedCount = DisplayItems.Count(i => i.IsSelected);
            // This runs after the SelectedCount change has already set SelectAll against all
            // items. It sets SelectAll again, this time leaving ImportNoteItem entries out of the
            // total, and this second result is the one kept.
            SelectAll = DisplayItems.Count(i => !(i is ImportNoteItem)) == SelectedCount;
        }

        public void SelectAllChanged()
        {
            // The items are copied, the collection is cleared, and a new collection is built.
            // Assigning DisplayItems raises its change, so the view rebinds to the updated
            // selection.
            ImportItem[] items = DisplayItems.ToArray();
            DisplayItems.Clear();
                foreach (ImportItem item in items)
                {

                    item.IsSelected = SelectAll;
                }
                DisplayItems = new System.Collections.ObjectModel.ObservableCollection<ImportItem>(items);
                // Setting the count fires OnPropertyChanged, which works out SelectAll again from
                // count versus items. With SelectAll true the values match; with false, 0 matches
                // only when the list is empty.
                SelectedCount = SelectAll ? items.Count() : 0;
        }

        private void SaveSelected()
        {
            // Only the vault items of selected entries are passed in one bulk insert.
            VaultService.BulkInsertVaultItem(DisplayItems.Where(x => x.IsSelected).Select(i => i.VaultItem).ToList());
        }

        public async Task AddToObroRiaAsync(bool isExtensionConnected)
        {
            // IsLoading also turns off AllowCSVImports for the length of the save.
            IsLoading = true;
            // The save runs on a pool thread, and the achievement step does not start until the
            // save has finished.
            await Task.Run(() => { SaveSelected(); });

            if (ShowSkipMessage)
            {
                // In onboarding mode, the next navigation is handed to the achievement unlock as
                // its finish action. The target depends on whether the extension is connected.
                await TriggerAchievementAsync(() =>
                {
                    if (isExtensionConnected)
                    {
                        Navigate<OnboardingSuccessViewModel>();
                        return;
                    }
                    Navigate<AddExtensionViewModel>();
                    
                });
            }
            else
            {
                await TriggerAchievementAsync(null);
            }

            IsLoading = false;
        }

        /// <summary>
        /// The finish action goes to the achievement service. If the unlock result is not a
        /// success, the action is called here directly, so the flow still moves on.
        /// </summary>
        public async Task TriggerAchievementAsync(Action onFinish)
        {
            var result = await AchievementService.UnlockAchievementAsync(AchievementId.ImportItemsWindows, onFinish);
            if (!result.IsSuccess)
            {
                onFinish?.Invoke();
            }
        }

        /// <summary>
        /// Sorts a copy with ImportComparer and swaps in a new collection, which raises
        /// DisplayItems changed, so the view picks up the new order.
        /// </summary>
        public void Sort(ImportComparer.SortProperty property, ListSortDirection direction)
        {
            SortProperty = property;
            SortDirection = direction;
            var sortedList = DisplayItems.ToList();
            sortedList.Sort(new ImportComparer(property, direction));
            DisplayItems = new System.Collections.ObjectModel.ObservableCollection<ImportItem>(sortedList);
        }

        public DisposableString GetPassword(LoginItem item)
        {
            return VaultItemService.GetPasswordFromLoginItem(item);
        }

        public DecryptedCreditCardContent DecryptCreditCard(CreditCardItem item)
        {
            return VaultItemService.DecryptCreditCard(item);
        }

        public DecryptedLoginItemContent DecryptLogin(LoginItem item)
        {
            return VaultItemService.DecryptLoginItem(item);
        }

        public string FormatCreditCardNumber(string cardNumber)
        {
            return CreditCardService.FormatCardNumber(cardNumber);
        }

        #endregion

        #region RelayCommands

        /// <summary>
        /// Called when we need to import a .csv file
        /// </summary>
        private RelayCommand<string> _importCsvCommand;
        public RelayCommand<string> ImportCsvCommand => _importCsvCommand ?? (_importCsvCommand = new RelayCommand<string>(ExecuteImportCsvCommand));

        /// <summary>
        /// This is the command path for CSV import. A non-empty result opens a fresh import screen
        /// with the items. An empty or failed result marks the file invalid and stops loading,
        /// which disables CSV input until it is reset.
        /// </summary>
        protected virtual async void ExecuteImportCsvCommand(string path)
        {
            var result = await Task.Run(() => ImportService.ImportCsv(path));

            if (result.IsSuccess && result.Value.Count > 0)
            {
                Navigate<SettingsImportViewModel>(new ImportFlowEventArgs(ShowSkipMessage, result.Value));
            }
            else
            {
                IsLoading = false;
                IsInvalidFile = true;
            }
        }

        private RelayCommand _backCommand;
        public RelayCommand BackCommand => _backCommand ?? (_backCommand = new RelayCommand(ExecuteBackCommand));

        private RelayCommand<bool> _skipCommand;
        public RelayCommand<bool> SkipCommand => _skipCommand ?? (_skipCommand = new RelayCommand<bool>(ExecuteSkipCommand));

        private void ExecuteSkipCommand(bool isExtensionConnected)
        {
            if (isExtensionConnected)
            {
                Navigate<OnboardingSuccessViewModel>();
            }
            else
            {
                Navigate<AddExtensionViewModel>();
            }
        }

        #endregion

        #region Event Handlers

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // The selection counts all displayed items, note items included, unlike
            // RefreshFilters.
            if (args.PropertyName.Equals(nameof(SelectedCount)))
                SelectAll= SelectedCount == DisplayItems.Count();
            // Each show flag maps to the exact source string that AddItems uses for that browser.
            if (args.PropertyName.Equals(nameof(ShowChromeImports)))
                RefreshFilters("Chrome", ShowChromeImports);
            else if (args.PropertyName.Equals(nameof(ShowFirefoxImports)))
                RefreshFilters("Firefox", ShowFirefoxImports);
            else if (args.PropertyName.Equals(nameof(ShowEdgeImports)))
                RefreshFilters("Edge", ShowEdgeImports);
        }

        #endregion

        #region Base Functions

        protected override void OnNavigatedTo(object param)
        {
            // A parameter of any other type is ignored.
            if (param is ImportFlowEventArgs flowArgs)
            {
                ShowSkipMessage = flowArgs.ShowSkipMessage;

                // A browser search with no results shows the error and adds nothing; the item list
                // is checked only when there is no such error.
                if (flowArgs.Error == ErrorType.ImportNoResults)
                {
                    ShowBrowserError = true;
                    return;
                }
                if (flowArgs.ImportItems != null)
                {
                    ShowBrowserError = false;
                    AddItems(flowArgs.ImportItems);
                }
            }
        }

        protected virtual void ExecuteBackCommand()
        {
            NavigateBack();
        }

        #endregion
    }
}
