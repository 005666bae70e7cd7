/*
 * Shows desktop notification windows for achievements and copied one-time codes, but only while
 * the security notifications setting is on. Each show method checks the setting on the calling
 * thread, then queues work on the application dispatcher that closes the window stored by the
 * previous call and stores the new one.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ObroRia.App.Windows;
using ObroRia.Models.Achievements;
using ObroRia.Services.Interfaces;

namespace ObroRia.App.Services
{
    class NotificationService : INotificationService
    {
        private readonly ISettingsService SettingsService;

        /// <summary>
        /// Read live from settings on every call, so a change applies to the next notification.
        /// </summary>
        public bool DesktopNotificationEnabled { get => SettingsService.SecurityNotificationsEnabled; }

        public NotificationService(ISettingsService settingsService)
        {
            SettingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        }

        public void ShowAchievementNotification(AchievementDefinition achievement)
        {
            if (DesktopNotificationEnabled)
            {
                // BeginInvoke returns at once; the window is replaced later on the UI thread at
                // Render priority.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    _currentNotification?.Close();
                    _currentNotification = new NotificationWindow(achievement);
                }));
            }
        }

        public void ShowMultiAchievementNotification(List<AchievementDefinition> achievements)
        {
            if (DesktopNotificationEnabled)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    _currentNotification?.Close();
                    _currentNotification = new NotificationWindow(achievements);
                }));
            }
        }

        public void ShowOTPCopiedNotification(string name)
        {
            if (DesktopNotificationEnabled)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    _currentNotification?.Close();
                    _currentNotification = new NotificationWindow(name);
                }));
            }
        }

        /// <summary>
        /// Touched only inside dispatcher callbacks, so it is read and written on the UI thread
        /// alone.
        /// </summary>
        private NotificationWindow _currentNotification;
    }
}
