/*
 * Exposes user settings as properties over one SettingsConfiguration object, stored as JSON under
 * a single persistence key. The constructor loads that object, or creates and saves a default one
 * when it cannot be loaded. Every setter follows the same sequence: skip if the value is
 * unchanged, update the object, persist the whole object, then raise SettingChanged with the
 * property's name and new value.
 */
using ObroRia.Common;
using ObroRia.Models.Settings;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace ObroRia.Services.Implementations
{
    public class SettingsService : ISettingsService
    {
        /// <summary>
        /// Never null after the constructor: LoadConfiguration sets it to the loaded object or a
        /// new default.
        /// </summary>
        SettingsConfiguration _configuration;

        IPersistenceService PersistenceService { get; }
        ILoggerService LoggerService { get; }

        internal static class PersistenceKey 
        {
            public static readonly string SettingsConfiguration = "settings_configuration";
        }

        public bool LaunchAtStartup
        {
            get => _configuration.LaunchAtStartup;
            set
            {
                // Comparing with the current value first means assigning an unchanged value
                // neither writes to disk nor raises SettingChanged.
                if (value != LaunchAtStartup)
                {
                    _configuration.LaunchAtStartup = value;
                    // SaveConfiguration discards the Result of Persist, so the event below is
                    // raised even when the write fails.
                    SaveConfiguration();
                    // CallerMemberName fills propertyName with this property's name,
                    // LaunchAtStartup, and the new value is boxed into the event args.
                    RaiseSettingChanged(value);
                }
            }
        }

        public bool SecurityNotificationsEnabled
        {
            get => _configuration.SecurityNotificationsEnabled;
            set
            {
                if (value != SecurityNotificationsEnabled)
                {
                    _configuration.SecurityNotificationsEnabled = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }

        public bool AppUpdateNotificationsEnabled
        {
            get => _configuration.AppUpdateNotificationsEnabled;
            set
            {
                if (value != AppUpdateNotificationsEnabled)
                {
                    _configuration.AppUpdateNotificationsEnabled = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }

        public bool InactiveLock
        {
            get => _configuration.InactiveLock;
            set
            {
                if (value != InactiveLock)
                {
                    _configuration.InactiveLock = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }

        public TimeSpan InactiveLockTime
        {
            get => _configuration.InactiveLockTime;
            set
            {
                // TimeSpan equality compares ticks, so only a different duration triggers a save.
                if (value != InactiveLockTime)
                {
                    _configuration.InactiveLockTime = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }


        public bool LockOnSleep
        {
            get => _configuration.LockOnSleep;
            set
            {
                if (value != LockOnSleep)
                {
                    _configuration.LockOnSleep = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }

        public bool LockOnScreenLocked
        {
            get => _configuration.LockOnScreenLocked;
            set
            {
                if (value != LockOnScreenLocked)
                {
                    _configuration.LockOnScreenLocked = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }

        public bool CollapsedNavigation
        {
            get => _configuration.CollapsedNavigation;
            set
            {
                if (value != CollapsedNavigation)
                {
                    _configuration.CollapsedNavigation = value;
                    SaveConfiguration();
                    RaiseSettingChanged(value);
                }
            }
        }


        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public SettingsService(IPersistenceService persistenceService, ILoggerService loggerService)
        {
            this.PersistenceService = persistenceService;
            LoggerService = loggerService;

            LoadConfiguration();
        }

        void LoadConfiguration()
        {
            // Fails both when the key is absent, as on a first run or after the store was erased
            // or came up empty, and when the stored JSON cannot be deserialized as
            // SettingsConfiguration.
            var configurationResult = this.PersistenceService.GetObject<SettingsConfiguration>(PersistenceKey.SettingsConfiguration);
            if (configurationResult.IsSuccess)
            {
                _configuration = configurationResult.Value;
                return;
            }

            // otherwise create a settings file
            _configuration = new SettingsConfiguration();
            // When this write succeeds, the next start loads the defaults instead of taking this
            // branch again.
            SaveConfiguration();
            LoggerService.Log("SettingsService: Creating new configuration file.");
            return;
        }

        void SaveConfiguration()
        {
            // Serializes the whole configuration object under the single key, so every setter
            // rewrites all settings.
            this.PersistenceService.Persist(PersistenceKey.SettingsConfiguration, _configuration);
        }

        void RaiseSettingChanged(object value, [CallerMemberName] string propertyName = null)
        {
            // Handlers run synchronously on the thread that set the property, after the save has
            // been attempted.
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(propertyName, value));
        }
    }
}
