using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Views;
using ObroRia.Models;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client
{
    /// <summary>
    /// The client's side menu: its entries, its collapsed state (kept in the settings) and the
    /// trial text.
    /// </summary>
    public class MenuViewModel : NavigationViewModel
    {
        private MenuItem _selectedMenuItem;
        private string _trialTimeRemaining;

        private ISettingsService SettingsService { get; }
        private IAccountInfoService AccountInfoService { get; }

        public ObservableCollection<MenuItem> TopMenuItems { get; }

        public ObservableCollection<MenuItem> BottomMenuItems { get; }

        /// <summary>
        /// The entry of the top list to show; set when another part of the app asks for an entry.
        /// </summary>
        public MenuItem SelectedMenuItem
        {
            get => _selectedMenuItem;
            set
            {
                if (value != _selectedMenuItem)
                {
                    _selectedMenuItem = value;
                    RaisePropertyChanged();
                }
            }
        }

        public bool MenuCollapsed
        {
            get => SettingsService.CollapsedNavigation;
            set
            {
                if (value != SettingsService.CollapsedNavigation)
                {
                    SettingsService.CollapsedNavigation = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Empty unless the account is on a trial.
        /// </summary>
        public string TrialTimeRemaining
        {
            get => _trialTimeRemaining;
            private set
            {
                if (value != _trialTimeRemaining)
                {
                    _trialTimeRemaining = value;
                    RaisePropertyChanged();
                }
            }
        }

        public MenuViewModel(INavigationService navigationService, ISettingsService settingsService, IAchievementService achievementService, IAccountInfoService accountInfoService)
            : base(navigationService)
        {
            SettingsService = settingsService;
            AccountInfoService = accountInfoService;

            TopMenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.AllItems, "All Items"),
                new MenuItem(MenuItemType.Logins, "Logins"),
                new MenuItem(MenuItemType.SecureNotes, "Secure Notes"),
                new MenuItem(MenuItemType.CreditCards, "Credit Cards"),
                new MenuItem(MenuItemType.Trash, "Trash"),
                new MenuItem(MenuItemType.Achievements, "Achievements")
            };
            BottomMenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem(MenuItemType.Lock, Strings.Lock),
                new MenuItem(MenuItemType.Settings, "Settings")
            };

            MessengerInstance.Register<ShowMenuItemMessage>(this, HandleShowMenuItemMessage);
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            UpdateTrialInfo();
        }

        public void UpdateTrialInfo()
        {
            var fullVersionUntil = AccountInfoService.FullVersionUntil();
            if (!AccountInfoService.IsTrial() || fullVersionUntil == null)
            {
                TrialTimeRemaining = "";
                return;
            }

            var daysLeft = (int)Math.Ceiling((fullVersionUntil.Value - DateTime.UtcNow).TotalDays);
            TrialTimeRemaining = daysLeft <= 1 ? Strings.FreeTrialLastDay : string.Format(Strings.FreeTrialDaysLeftFormat, daysLeft);
        }

        /// <summary>
        /// Search results are shown under All Items.
        /// </summary>
        private void HandleShowMenuItemMessage(ShowMenuItemMessage m)
        {
            var type = m.Type == MenuItemType.SearchResults ? MenuItemType.AllItems : m.Type;
            SelectedMenuItem = TopMenuItems.FirstOrDefault(i => i.Type == type);
        }
    }
}
