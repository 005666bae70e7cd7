/*
 * Mutable JSON model of application settings for startup launch, notifications, automatic locking
 * and navigation layout, with a parameterless constructor supplying the initial values.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObroRia.Models.Settings
{
    public class SettingsConfiguration
    {
        [JsonProperty("launch_at_startup")]
        public bool LaunchAtStartup { get; set; }

        /// <summary>
        /// Populate with DefaultValue(true) makes a missing key deserialize as true instead of
        /// false.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty("security_notifications_enabled", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool SecurityNotificationsEnabled { get; set; }

        [DefaultValue(true)]
        [JsonProperty("app_update_notifications_enabled", DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AppUpdateNotificationsEnabled { get; set; }

        [JsonProperty("inactive_lock")]
        public bool InactiveLock { get; set; }

        /// <summary>
        /// Newtonsoft.Json writes a TimeSpan as a string such as "09:00:00"; the parameterless
        /// constructor starts it at nine hours with InactiveLock on.
        /// </summary>
        [JsonProperty("inactive_lock_time")]
        public TimeSpan InactiveLockTime { get; set; }

        [JsonProperty("lock_on_sleep")]
        public bool LockOnSleep { get; set; }

        [JsonProperty("collapsed_navigation")]
        public bool CollapsedNavigation { get; set; }

        [JsonProperty("lock_on_screen_locked")]
        public bool LockOnScreenLocked { get; set; }

        /// <summary>
        /// As the JsonConstructor this runs on deserialization, so a missing key gives false or
        /// TimeSpan.Zero rather than the parameterless constructor's values; only the two Populate
        /// notification flags come back true.
        /// </summary>
        [JsonConstructor]
        public SettingsConfiguration(bool launchAtStartup, bool securityNotificationsEnabled, bool appUpdateNotificationsEnabled, bool inactiveLock, TimeSpan inactiveLockTime, bool lockOnSleep, bool collapsedNavigation, bool lockOnScreenLocked)
        {
            LaunchAtStartup = launchAtStartup;
            SecurityNotificationsEnabled = securityNotificationsEnabled;
            AppUpdateNotificationsEnabled = appUpdateNotificationsEnabled;
            InactiveLock = inactiveLock;
            InactiveLockTime = inactiveLockTime;
            LockOnSleep = lockOnSleep;
            CollapsedNavigation = collapsedNavigation;
            LockOnScreenLocked = lockOnScreenLocked;
        }

        // parameterless constructor is needed for serialization purporses
        public SettingsConfiguration() : this(false, true, true, true, new TimeSpan(9, 0, 0), false, false, false)
        { }
    }
}
