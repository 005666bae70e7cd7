/*
 * Shows the user's achievements with grouped duplicates collapsed, and tracks counts that feed the
 * progress text, the filter visibility and a promo threshold. The constructor builds the list once
 * straight away. Load attaches service event handlers that rebuild the list or recompute the promo
 * flag through RunOnMainThread, and unload detaches them. Other methods filter entries for
 * display, mark entries as seen, replay completed ones, and turn an achievement's ID into a
 * navigation or message that starts the matching task.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Views;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Achievements;
using ObroRia.Services;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Messages.CreateVaultItem;
using ObroRia.ViewModels.Resources;
using ObroRia.ViewModels.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ObroRia.ViewModels.Client.Achievements
{
    public class AchievementViewModel : NavigationViewModel
    {
        private ObservableCollection<UserAchievement> _achievements;
        private ObservableCollection<FilterItem> _filterItems;
        private FilterItem _selectedFilterItem;
        private int _eligibleUnlockedAchievementCount;
        private int _promoRequirement;
        private int _unlockedAchievementCount;
        private int _achievementTotal;
        private bool _isPromoEnabled;
        private string _upgradeLink;

        /// <summary>
        /// AchievementService Service Instance.
        /// </summary>
        private IAchievementService AchievementService { get; }
        private IApiClientService ApiService { get; }
        private IAccountInfoService AccountInfoService { get; }

        /// <summary>
        /// List of achievements that are made available for view
        /// </summary>
        public ObservableCollection<UserAchievement> Achievements
        {
            get => _achievements;
            private set
            {
                if (value != _achievements)
                {
                    _achievements = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// A new filtered list is built on every read, so it reflects the current entries and the
        /// current time.
        /// </summary>
        public List<UserAchievement> AchievementsToReveal => Achievements.Where(ShouldBeRevealed).ToList();

        public ObservableCollection<FilterItem> FilterItems
        {
            get => _filterItems;
            private set
            {
                if (value != _filterItems)
                {
                    _filterItems = value;
                    RaisePropertyChanged();
                }
            }
        }

        public FilterItem SelectedFilterItem
        {
            get => _selectedFilterItem;
            set
            {
                if (value != _selectedFilterItem)
                {
                    _selectedFilterItem = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// With 0 of 10 unlocked or 10 of 10 unlocked this is false, and with 4 of 10 it is true.
        /// In the first two cases one of the Locked or Unlocked filters would match nothing.
        /// </summary>
        public bool ShowFilter => UnlockedAchievementCount != 0 && UnlockedAchievementCount != AchievementTotal;

        public int EligibleUnlockedAchievementCount
        {
            get => _eligibleUnlockedAchievementCount;
            private set
            {
                if (value != _eligibleUnlockedAchievementCount)
                {
                    _eligibleUnlockedAchievementCount = value;
                    RaisePropertyChanged();
                    // PromoUnlocked and the promo text derive from this value, so they are raised
                    // here. PromoRequirement's setter raises the same pair.
                    RaisePropertyChanged(() => PromoUnlocked);
                    RaisePropertyChanged(() => AchievementPromoProgressText);
                }
            }
        }

        public int PromoRequirement
        {
            get => _promoRequirement;
            private set
            {
                if (value != _promoRequirement)
                {
                    _promoRequirement = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => PromoUnlocked);
                    RaisePropertyChanged(() => AchievementPromoProgressText);
                }
            }
        }

        public int UnlockedAchievementCount
        {
            get => _unlockedAchievementCount;
            private set
            {
                if (value != _unlockedAchievementCount)
                {
                    // ShowFilter, AllAchievementsUnlocked and the progress text all read this
                    // count and AchievementTotal, so both setters raise all three.
                    _unlockedAchievementCount = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ShowFilter);
                    RaisePropertyChanged(() => AllAchievementsUnlocked);
                    RaisePropertyChanged(() => AchievementProgressText);
                }
            }
        }

        public int AchievementTotal
        {
            get => _achievementTotal;
            private set
            {
                if (value != _achievementTotal)
                {
                    _achievementTotal = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ShowFilter);
                    RaisePropertyChanged(() => AllAchievementsUnlocked);
                    RaisePropertyChanged(() => AchievementProgressText);
                }
            }
        }

        public bool IsPromoEnabled
        {
            get => _isPromoEnabled;
            private set
            {
                if (value != _isPromoEnabled)
                {
                    _isPromoEnabled = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// The count is capped at the requirement: 7 eligible against a requirement of 5 formats as
        /// 5 and 5.
        /// </summary>
        public string AchievementPromoProgressText => string.Format(Strings.AchievementsUnlockedFormat,
            Math.Min(EligibleUnlockedAchievementCount, PromoRequirement), PromoRequirement);

        public string AchievementProgressText => string.Format(Strings.AchievementsUnlockedFormat,
            UnlockedAchievementCount, AchievementTotal);

        public bool PromoUnlocked => EligibleUnlockedAchievementCount >= PromoRequirement;

        /// <summary>
        /// An empty list gives a total of 0, which makes this true.
        /// </summary>
        public bool AllAchievementsUnlocked => UnlockedAchievementCount >= AchievementTotal;

        public string UpgradeLink
        {
            get => _upgradeLink;
            set
            {
                if (value != _upgradeLink)
                {
                    _upgradeLink = value;
                    RaisePropertyChanged();
                }
            }
        }

        public AchievementViewModel(INavigationService navigationService, IAchievementService achievements, IApiClientService apiService, IAccountInfoService accountInfoService)
            : base(navigationService)
        {
            Achievements = new ObservableCollection<UserAchievement>();

            FilterItems = new ObservableCollection<FilterItem>
            {
                new FilterItem(Strings.AllAchievements, AchievementFilterType.None),
                new FilterItem(Strings.Locked, AchievementFilterType.Locked),
                new FilterItem(Strings.Unlocked, AchievementFilterType.Unlocked),
            };
            // The services must be assigned before UpdateAchievementsList runs, because that
            // method queries both of them.
            AchievementService = achievements;
            ApiService = apiService;
            AccountInfoService = accountInfoService;
            UpdateAchievementsList();
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            // Load and unload must stay paired; loading twice without an unload attaches each
            // handler twice and makes every event rebuild the list twice.
            AchievementService.AchievementUnlocked += AchievementService_AchievementUnlocked;
            AchievementService.AchievementsUpdated += AchievementService_AchievementsUpdated;
            AccountInfoService.IsPremiumChanged += AccountInfoService_IsPremiumChanged;
            AccountInfoService.IsTrialChanged += AccountInfoService_IsTrialChanged;

            // The handlers are detached while the view is unloaded, so account changes from that
            // time are picked up here.
            UpdateIsPromoEnabled(AccountInfoService.IsPremium(), AccountInfoService.IsTrial(), PromoRequirement);
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            AccountInfoService.IsPremiumChanged -= AccountInfoService_IsPremiumChanged;
            AccountInfoService.IsTrialChanged -= AccountInfoService_IsTrialChanged;
            AchievementService.AchievementUnlocked -= AchievementService_AchievementUnlocked;
            AchievementService.AchievementsUpdated -= AchievementService_AchievementsUpdated;
        }

        private void AccountInfoService_IsTrialChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            RunOnMainThread(() =>
            {
                // This handler uses the premium and trial state carried by the event rather than
                // querying the service again; the premium handler does the same.
                UpdateIsPromoEnabled(e.IsPremium, e.IsTrial, PromoRequirement);
            });
        }

        private void AccountInfoService_IsPremiumChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            RunOnMainThread(() =>
            {
                UpdateIsPromoEnabled(e.IsPremium, e.IsTrial, PromoRequirement);
            });
        }

        private void AchievementService_AchievementsUpdated(object sender, EventArgs e)
        {
            RunOnMainThread(() =>
            {
                UpdateAchievementsList();
            });
        }

        private void AchievementService_AchievementUnlocked(object sender, AchievementUnlockedEventArgs e)
        {
            RunOnMainThread(() =>
            {
                // The event arguments are ignored; any unlock rebuilds the whole list from the
                // service.
                UpdateAchievementsList();
            });
        }

        private void UpdateIsPromoEnabled(bool isPremium, bool isTrial, int promoRequirement)
        {
            // The promo is on only when the requirement is positive and the account is either not
            // premium or on trial. Premium without trial gives false; premium on trial gives true.
            IsPromoEnabled = (promoRequirement > 0) && (!isPremium || isTrial);
        }

        private void UpdateAchievementsList()
        {
            var achievements = AchievementService.GetAchievements();
            PromoRequirement = AchievementService.GetAchievementDiscountThreshold();

            UpdateIsPromoEnabled(AccountInfoService.IsPremium(), AccountInfoService.IsTrial(), PromoRequirement);

            // This counts over every achievement the service returns, including group members
            // hidden below. UnlockedAchievementCount counts only the visible ones.
            EligibleUnlockedAchievementCount = achievements.Count(a => a.EligibleForDiscount && a.Completed);

            // This becomes the set of group ids already encountered
            var completedAchievementGroups = new HashSet<string>();

            // This becomes the subset of achievement IDs that are not the first achievement with its group ID
            // and therefore should be hidden in the default view.
            var groupedAchievementIds = new HashSet<string>();

            // Taken once so that every entry without a timestamp sorts with the same key. Those
            // entries land after earlier timestamps and before later ones.
            var now = DateTime.UtcNow;

            // Within each group the earliest timestamp wins, and on a tie an entry whose Platform
            // contains Windows comes first. The winner stays visible and later members are hidden.
            // For example, group g with A stamped earlier and B unstamped keeps A and hides B.
            // Entries with no GroupId are never hidden.
            foreach (var achievement in achievements.Where(a => a.GroupId != null).OrderBy(a => a.Timestamp ?? now).ThenByDescending(a => a.Platform.Contains(Platforms.Windows)))
            {
                if (completedAchievementGroups.Contains(achievement.GroupId))
                {
                    groupedAchievementIds.Add(achievement.AchievementId);
                }
                else
                {
                    completedAchievementGroups.Add(achievement.GroupId);
                }
            }

            // The same collection instance is cleared and refilled, so bindings keep it and the
            // Achievements setter does not fire.
            Achievements.Clear();
            // Entries whose FreshUntil is after DateTime.MinValue come first, then entries ordered
            // by ascending Priority. A null FreshUntil compares as false and sorts with the
            // non-fresh entries.
            foreach (var achievement in achievements.Where(a => !groupedAchievementIds.Contains(a.AchievementId)).OrderByDescending(a => a.FreshUntil > DateTime.MinValue).ThenBy(a => a.Priority))
            {
                Achievements.Add(achievement);
            }

            // Both counts come from the visible list, so hidden group members count toward
            // neither.
            AchievementTotal = Achievements.Count;
            UnlockedAchievementCount = Achievements.Count(a => a.Completed);
        }

        public bool ShouldShowAchievement(object achievement)
        {
            if (achievement is UserAchievement userAchievement)
            {
                // A null SelectedFilterItem falls through the switch to the return below, so
                // everything shows until a filter is chosen.
                switch (SelectedFilterItem?.Type)
                {
                    case AchievementFilterType.None: return true;
                    case AchievementFilterType.Locked: return !userAchievement.Completed;
                    case AchievementFilterType.Unlocked: return userAchievement.Completed;
                }

                return true;
            }

            // Anything other than a UserAchievement is filtered out.
            return false;
        }

        public bool HasPendingAchievement()
        {
            return AchievementService.HasPendingAchievement();
        }

        public async Task MarkAchievementsAsSeenAsync()
        {
            // Sends all unseen IDs at once and completes when every call has finished; with no
            // unseen entries it completes at once. The Seen flags on the entries are not changed
            // here.
            await Task.WhenAll(Achievements.Where(a => !a.Seen).Select(a => AchievementService.SeenAchievementAsync(a.AchievementId)));
        }

        public async Task PlayAchievementAsync(object achievement)
        {
            // Only completed achievements are replayed; anything else is ignored.
            if (achievement is UserAchievement userAchievement && userAchievement.Completed)
            {
                await AchievementService.UnlockAchievementAsync(userAchievement.AchievementId, null, true);
            }
        }

        public async Task UnlockAchievementAsync(object parameter)
        {
            // Takes an AchievementDefinition rather than a UserAchievement. Any other parameter,
            // or an ID that matches no branch below, does nothing.
            if (!(parameter is AchievementDefinition achievement))
            {
                return;
            }

            if (achievement.AchievementId == AchievementId.StrongMasterPassword)
            {
                Navigate<ChangePasswordConfirmOldPasswordViewModel>();
            }
            else if (achievement.AchievementId == AchievementId.BrowserExtensionAddedWindows)
            {
                MessengerInstance.Send(new ShowAddExtensionWindowMessage());
            }
            else if (achievement.AchievementId == AchievementId.ImportItemsWindows)
            {
                MessengerInstance.Send(new ShowImportWindowMessage(false));
            }
            else if (achievement.AchievementId == AchievementId.AddCreditCard)
            {
                MessengerInstance.Send(new CreateVaultItemMessage(MenuItemType.CreditCard));
            }
            else if (achievement.AchievementId == AchievementId.AddSecureNote)
            {
                MessengerInstance.Send(new CreateVaultItemMessage(MenuItemType.SecureNote));
            }
            else if (achievement.AchievementId == AchievementId.AccountUpgrade)
            {
                // Receives null when fetching the link fails; in that case an error banner has
                // already been sent.
                UpgradeLink = await GetUpgradeLinkAsync();
            }
            else if (achievement.AchievementId.StartsWith("newDeviceAdded"))
            {
                MessengerInstance.Send(new AddNewDeviceMessage());
            }
            else if (achievement.AchievementId == AchievementId.ShareABear)
            {
                MessengerInstance.Send(new ShowSocialShareWindowMessage());
            }
        }

        /// <summary>
        /// Used to compute if a given achievement should be revealed in current viewing state of the app
        /// </summary>
        /// <param name="achievement">Achievment to check</param>
        public bool ShouldBeRevealed(UserAchievement achievement)
        {
            // A null FreshUntil makes the lifted comparison false, so such entries are never
            // revealed. Revealed entries must also be neither completed nor seen, and their
            // FreshUntil must be later than the current UTC time.
            return !achievement.Completed && !achievement.Seen && achievement.FreshUntil?.Ticks > DateTime.UtcNow.Ticks;
        }

        public async Task<string> GetUpgradeLinkAsync()
        {
            // On failure this posts a generic connection error banner and returns null instead of
            // throwing.
            var result = await ApiService.GetUpgradeLinkAsync();
            if (result.IsSuccess)
            {
                return result.Value;
            }

            MessengerInstance.Send(new ShowErrorBannerMessage(ErrorStrings.GenericConnection));
            return null;
        }
    }
}
