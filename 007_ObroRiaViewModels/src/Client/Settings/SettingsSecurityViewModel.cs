/*
 * Binds the security settings screen to the settings service: lock on sleep, lock on screen lock,
 * timed lock, and the inactivity timeout. The timeout is chosen from a fixed ladder of minute
 * values. Moving TimeoutIndex writes the matching minutes into the service and sets the shown
 * description. On load the view model subscribes to service changes and snaps the stored timeout
 * down to a ladder step. On unload it unsubscribes. The change handler maps service property names
 * onto this view model's properties so outside edits refresh the bindings.
 */
using GalaSoft.MvvmLight.Views;
using System;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Events;
using ObroRia.ViewModels.Shared;

namespace ObroRia.ViewModels.Client.Settings
{
    public class SettingsSecurityViewModel : NavigationViewModel
    {
        #region Fields

        private int _timeoutIndex;
        private string _timeoutDescription;

        #endregion

        #region Properties

        private ISettingsService SettingsService { get; }

        /// <summary>
        /// With seven ladder entries, the highest valid index is 6.
        /// </summary>
        public int MaxTimeoutIndex => TimeoutValuesMinutes.Length - 1;

        public int TimeoutIndex
        {
            get => _timeoutIndex;
            set
            {
                if (value == _timeoutIndex) return;
                _timeoutIndex = value;
                RaisePropertyChanged(nameof(TimeoutIndex));
                // Each index change writes the step's minutes through to the service at once.
                UpdateTimeoutValues();
            }
        }

        public string TimeoutDescription
        {
            get => _timeoutDescription;
            set
            {
                if (value == _timeoutDescription) return;
                _timeoutDescription = value;
                RaisePropertyChanged(nameof(TimeoutDescription));
            }
        }

        /// <summary>
        /// The minutes and description arrays run in parallel by index and must keep the same
        /// length and order.
        /// </summary>
        public readonly int[] TimeoutValuesMinutes = { 5, 15, 60, 120, 240, 540, 1440 };
        public readonly string[] TimeoutDescriptions = { Resources.Strings.LockTimer5m, Resources.Strings.LockTimer15m,
                                                         Resources.Strings.LockTimer1h, Resources.Strings.LockTimer2h,
                                                         Resources.Strings.LockTimer4h, Resources.Strings.LockTimer9h,
                                                         Resources.Strings.LockTimer1d };

        public bool LockOnSleep
        {
            get => SettingsService.LockOnSleep;
            set
            {
                if (value == SettingsService.LockOnSleep) return;
                SettingsService.LockOnSleep = value;
                RaisePropertyChanged(nameof(LockOnSleep));
            }
        }

        public bool LockOnScreenLocked
        {
            get => SettingsService.LockOnScreenLocked;
            set
            {
                if (value == LockOnScreenLocked) return;
                SettingsService.LockOnScreenLocked = value;
                RaisePropertyChanged(nameof(LockOnScreenLocked));
            }
        }

        public bool IsTimedLock
        {
            get => SettingsService.InactiveLock;
            set
            {
                if (value == SettingsService.InactiveLock) return;
                SettingsService.InactiveLock = value;
                RaisePropertyChanged(nameof(IsTimedLock));
            }
        }

        public int LockMinutes
        {
            // Whole minutes are taken from the stored TimeSpan, dropping any fraction; the setter
            // stores the value back as a TimeSpan of that many minutes.
            get => (int)SettingsService.InactiveLockTime.TotalMinutes;
            set
            {
                if (value == (int)SettingsService.InactiveLockTime.TotalMinutes) return;
                SettingsService.InactiveLockTime = TimeSpan.FromMinutes(value);
                RaisePropertyChanged(nameof(LockMinutes));
            }
        }

        #endregion

        #region Constructor

        public SettingsSecurityViewModel(INavigationService navigationService, ISettingsService settingsService) : base(navigationService)
        {
            SettingsService = settingsService;
        }

        #endregion

        #region Methods

        private void UpdateTimeoutValues()
        {
            // An index outside the ladder leaves the stored minutes and the description unchanged.
            if (TimeoutIndex < 0 || TimeoutIndex > MaxTimeoutIndex) return;

            LockMinutes = TimeoutValuesMinutes[TimeoutIndex];
            TimeoutDescription = TimeoutDescriptions[TimeoutIndex];
        }

        #endregion

        #region Base Overrides

        protected override void ExecuteLoadCommand()
        {
            base.ExecuteLoadCommand();
            SettingsService.SettingChanged += SettingsServiceOnSettingChanged;

            // We round down to the nearest throttle setting
            int timeout = LockMinutes;
            // Example: a stored 90 minutes matches index 2 (60), which then saves 60 minutes. A
            // stored 3 minutes matches nothing and gives -1.
            int index = Array.FindLastIndex(TimeoutValuesMinutes, x => x <= timeout);
            // When no step is at or below the stored value, the code falls back to index 1, which
            // is 15 minutes.
            TimeoutIndex = (index >= 0 && index <= MaxTimeoutIndex) ? index : 1;

            // This call is needed because the TimeoutIndex setter returns early when the index
            // does not change. Without it, an index equal to the current one, such as 0 on first
            // load, would leave the description empty.
            UpdateTimeoutValues();
        }

        protected override void ExecuteUnloadCommand()
        {
            base.ExecuteUnloadCommand();
            // The handler subscribed on load is removed here, so load and unload must come in
            // pairs to avoid duplicate handlers.
            SettingsService.SettingChanged -= SettingsServiceOnSettingChanged;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Service names map to view model names that do not always match, for example
        /// InactiveLockTime to LockMinutes and InactiveLock to IsTimedLock.
        /// </summary>
        private void SettingsServiceOnSettingChanged(object sender, SettingChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(SettingsService.LockOnSleep)))
                RaisePropertyChanged(() => LockOnSleep);
            else if (args.PropertyName.Equals(nameof(SettingsService.LockOnScreenLocked)))
                RaisePropertyChanged(() => LockOnScreenLocked);
            else if (args.PropertyName.Equals(nameof(SettingsService.InactiveLockTime)))
                RaisePropertyChanged(() => LockMinutes);
            else if (args.PropertyName.Equals(nameof(SettingsService.InactiveLock)))
                RaisePropertyChanged(() => IsTimedLock);
        }

        #endregion
    }
}
