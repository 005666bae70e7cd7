/*
 * Footer view model that shows how long ago the last sync happened, a sync status, and trial or
 * upgrade information. Premium and trial state are read at construction, but sync and account
 * events are only handled between ExecuteLoadCommand and ExecuteUnloadCommand. Sync status events
 * and UpdateSyncInfoCommand both record the last sync time and then rebuild the summary text and
 * status from the elapsed time. Trial text is recomputed from the remaining full-version time on
 * construction, on trial changes and on every sync status change.
 */
using System;
using GalaSoft.MvvmLight.Command;
using ObroRia.Models.Network;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Resources;

namespace ObroRia.ViewModels.Shared
{
    public class SyncFooterViewModel : AchievementBannerViewModel
    {
        private string _syncSummary;
        private SyncStatus _syncStatus;
        private bool _isSyncEnabled;
        private bool _isTrial;
        private string _trialTimeRemaining;

        private IAccountInfoService AccountInfoService { get; }
        private ISyncService SyncService { get; }
        
        /// <summary>
        /// Only meaningful while HasSynced is true; when a sync time is missing, the previous value
        /// is left in place but not read.
        /// </summary>
        private DateTime LastSynced { get; set; }
        private bool HasSynced { get; set; }

        public string SyncSummary
        {
            get { return _syncSummary; }
            set
            {
                if (value != _syncSummary)
                {
                    _syncSummary = value;
                    RaisePropertyChanged();
                }
            }
        }

        public SyncStatus SyncStatus
        {
            get { return _syncStatus; }
            set
            {
                if (value != _syncStatus)
                {
                    _syncStatus = value;
                    RaisePropertyChanged();
                    // Syncing depends on both SyncStatus and IsSyncEnabled, so each of their
                    // setters announces it.
                    RaisePropertyChanged(() => Syncing);
                }
            }
        }

        public bool IsSyncEnabled
        {
            get { return _isSyncEnabled; }
            private set
            {
                if (value != _isSyncEnabled)
                {
                    _isSyncEnabled = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => Syncing);
                    RaisePropertyChanged(() => ShowUpgrade);
                }
            }
        }

        public bool Syncing
        {
            get { return IsSyncEnabled && SyncStatus == SyncStatus.Syncing; }
        }

        public bool IsTrial
        {
            get { return _isTrial; }
            private set
            {
                if (value != _isTrial)
                {
                    _isTrial = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => ShowUpgrade);
                }
            }
        }

        public bool ShowUpgrade
        {
            // The upgrade prompt shows for non-premium accounts and for trials.
            get { return !IsSyncEnabled || IsTrial; }
        }

        public string TrialTimeRemaining
        {
            get { return _trialTimeRemaining; }
            private set
            {
                if (value != _trialTimeRemaining)
                {
                    _trialTimeRemaining = value;
                    RaisePropertyChanged();
                    RaisePropertyChanged(() => TrialTimeRemainingCaps);
                }
            }
        }

        public string TrialTimeRemainingCaps
        {
            get { return TrialTimeRemaining?.ToUpper(); }
        }
        
        private RelayCommand _updateSyncInfoCommand;
        public RelayCommand UpdateSyncInfoCommand
        {
            get { return _updateSyncInfoCommand ?? (_updateSyncInfoCommand = new RelayCommand(UpdateSyncInfo)); }
        }

        private RelayCommand _syncCommand;
        public RelayCommand SyncCommand
        {
            // RelayCommand takes an Action, so this async lambda returns to the caller at its
            // first await without waiting for the sync to finish.
            get { return _syncCommand ?? (_syncCommand = new RelayCommand(async () => await SyncService.SyncWithServerAsync())); }
        }

        public SyncFooterViewModel(ISyncService syncService,
            IAccountInfoService accountInfoService, 
            IApiClientService apiService,
            IAchievementService achievementService,
            IBannerService bannerService) : base(achievementService, bannerService, apiService)
        {
            AccountInfoService = accountInfoService;
            SyncService = syncService;

            // Read once here; later changes arrive only through the events subscribed in
            // ExecuteLoadCommand.
            IsSyncEnabled = AccountInfoService.IsPremium();
            UpdateTrialInfo();
        }

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();

            // Each load must be paired with an unload, otherwise a handler is subscribed again and
            // runs once per subscription.
            SyncService.SyncStatusChanged += SyncService_SyncStatusChanged;
            AccountInfoService.IsTrialChanged += AccountInfoService_IsTrialChanged;
            AccountInfoService.IsPremiumChanged += AccountInfoService_IsPremiumChanged;
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();

            AccountInfoService.IsPremiumChanged -= AccountInfoService_IsPremiumChanged;
            AccountInfoService.IsTrialChanged -= AccountInfoService_IsTrialChanged;
            SyncService.SyncStatusChanged -= SyncService_SyncStatusChanged;
        }

        private void AccountInfoService_IsPremiumChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            IsSyncEnabled = e.IsPremium;
        }

        private void AccountInfoService_IsTrialChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            UpdateTrialInfo();
        }

        public async System.Threading.Tasks.Task SyncWithServerAsync()
        {
            await SyncService.SyncWithServerAsync();
        }

        private void SyncService_SyncStatusChanged(object sender, SyncStatusChangedEventArgs e)
        {
            // A null LastSynced in the event marks the account as never synced.
            HasSynced = e.LastSynced.HasValue;
            if (HasSynced)
            {
                LastSynced = e.LastSynced.Value;
            }

            UpdateSyncSummaryAndStatus();
            // Trial text is refreshed on every sync status change, so the days-left count also
            // updates after a sync.
            UpdateTrialInfo();
        }

        private void UpdateSyncInfo()
        {
            // The sync time is pulled from the service here rather than from an event, and trial
            // info is not refreshed on this path.
            var lastSynced = SyncService.LastSynced;
            HasSynced = lastSynced.HasValue;
            if (HasSynced)
            {
                LastSynced = lastSynced.Value;
            }

            UpdateSyncSummaryAndStatus();
        }

        private void UpdateTrialInfo()
        {
            IsTrial = AccountInfoService.IsTrial();
            var fullVersionUntil = AccountInfoService.FullVersionUntil();
            // Non-trial accounts and trials without an end date get an empty text.
            if (!IsTrial || !fullVersionUntil.HasValue)
            {
                TrialTimeRemaining = "";
                return;
            }

            TimeSpan timeRemaining = fullVersionUntil.Value.Subtract(DateTime.UtcNow);
            // One day or less, including a negative span, shows the last-day text. Otherwise days
            // are rounded up, so 2.3 days left shows 3.
            if (timeRemaining.TotalDays <= 1)
                TrialTimeRemaining = Strings.FreeTrialLastDay;
            else
                TrialTimeRemaining = string.Format(Strings.FreeTrialDaysLeftFormat,
                    (int) Math.Ceiling(timeRemaining.TotalDays));
        }

        private void UpdateSyncSummaryAndStatus()
        {
            // An ongoing sync in the service takes priority over any last sync time.
            if (SyncService.SyncStatus == SyncStatus.Syncing)
            {
                SyncStatus = SyncStatus.Syncing;
                SyncSummary = Strings.Syncing;
                return;
            }

            if (!HasSynced)
            {
                SyncStatus = SyncStatus.OutOfSync;
                SyncSummary = Strings.NotSynced;
            }
            else
            {
                // Elapsed time comes from the raw ticks of DateTime.Now minus those of LastSynced.
                TimeSpan timeSinceSync = new TimeSpan(DateTime.Now.Ticks - LastSynced.Ticks);
                SyncSummary = FormatTimeSinceString(timeSinceSync);
                SyncStatus = SyncStatusForTimeSpan(timeSinceSync);
            }
        }

        private string FormatTimeSinceString(TimeSpan timeSinceSync)
        {
            // Under 3 minutes counts as up to date, and under 10 minutes as a few minutes ago.
            if (timeSinceSync.TotalMinutes < 3)
            {
                return Strings.UpToDate;
            }

            if (timeSinceSync.TotalMinutes < 10)
            {
                return Strings.LastSynced + Strings.AFewMinutesAgo;
            }

            if (timeSinceSync.TotalMinutes < 60)
            {
                // The minutes component is used, so 25 minutes 40 seconds shows 25.
                return Strings.LastSynced + string.Format(Strings.MinutesAgoFormat, timeSinceSync.Minutes);
            }

            if (timeSinceSync.TotalHours < 2)
            {
                return Strings.LastSynced + Strings.OneHourAgo;
            }

            if (timeSinceSync.TotalHours < 24)
            {
                // From 2 to 24 hours the hours component is used, so 5 hours 40 minutes shows 5.
                return Strings.LastSynced + string.Format(Strings.HoursAgoFormat, timeSinceSync.Hours);
            }

            if (timeSinceSync.TotalHours < 48)
            {
                return Strings.LastSynced + Strings.Yesterday;
            }

            // From 48 hours the days component is used, so 3 days 4 hours shows 3.
            return Strings.LastSynced + string.Format(Strings.DaysAgoFormat, timeSinceSync.Days);
        }

        private SyncStatus SyncStatusForTimeSpan(TimeSpan timeSinceSync)
        {
            // Under an hour counts as Working and anything older as Warning; OutOfSync is set only
            // when no sync time is known.
            if (timeSinceSync.TotalMinutes < 60)
                return SyncStatus.Working;

            return SyncStatus.Warning;
        }
    }
}
