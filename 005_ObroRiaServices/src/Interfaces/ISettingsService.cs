/*
 * Holds user-editable app settings: launch at startup, security and update notifications,
 * inactivity locking with a TimeSpan delay, locking on sleep or screen lock, and collapsed
 * navigation. SettingChanged is raised when a setting changes.
 */
using System;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface ISettingsService
    {
        bool LaunchAtStartup { get; set; }

        bool SecurityNotificationsEnabled { get; set; }

        bool AppUpdateNotificationsEnabled { get; set; }

        bool InactiveLock { get; set; }

        TimeSpan InactiveLockTime { get; set; }

        bool LockOnSleep { get; set; }

        bool CollapsedNavigation { get; set; }

        bool LockOnScreenLocked { get; set; }

        event EventHandler<SettingChangedEventArgs> SettingChanged;
    }
}
