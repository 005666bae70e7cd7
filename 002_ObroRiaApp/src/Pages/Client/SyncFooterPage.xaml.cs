/*
 * Code-behind for a page whose view model supplies sync info and an achievement banner. On load it
 * runs the view model's load command, starts a timer that refreshes sync info every minute, and
 * starts tracking when the banner is seen. On unload it disposes the timer and runs the unload
 * command. Clicking the banner opens an upgrade link when a promo is unlocked, and otherwise shows
 * achievements.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    public partial class SyncFooterPage : Page
    {
        /// <summary>
        /// Created in Page_Loaded and disposed in Page_Unloaded.
        /// </summary>
        Timer UpdateSyncTimer;

        private SyncFooterViewModel ViewModel { get => DataContext as SyncFooterViewModel; }

        private bool DisableAchievementBar { get; set; }

        public SyncFooterPage()
        {
            InitializeComponent();
            ((AchievementBannerViewModel)ViewModel).IsExtension = false;
        }

        public SyncFooterPage(bool disableAchievementBar) : this()
        {
            DisableAchievementBar = disableAchievementBar;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ((ObroRiaViewModel)ViewModel).LoadCommand.Execute(null);

            // A due time of 0 runs the first refresh at once, then every 60000 ms (one minute).
            UpdateSyncTimer = new Timer((state) =>
            {
                // Timer callbacks run on a thread-pool thread, so the command is sent through the
                // page's dispatcher.
                Dispatcher.Invoke(() =>
                {
                    ViewModel?.UpdateSyncInfoCommand.Execute(null);
                });
            }, null, 0, 60000);

            if (DisableAchievementBar)
            {
                AchievementBannerContainer.Visibility = Visibility.Collapsed;
            }

            // The handler catches later visibility changes, and the check below covers a banner
            // that is already visible at load.
            AchievementBannerContainer.IsVisibleChanged += AchievementBannerContainer_IsVisibleChanged;
            if (AchievementBannerContainer.IsVisible && !DisableAchievementBar)
            {
                ((AchievementBannerViewModel)ViewModel).TrackBannerView();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            UpdateSyncTimer.Dispose();

            ((ObroRiaViewModel)ViewModel).UnloadCommand.Execute(null);
        }

        private async void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            await ShowUpgrade();
        }

        async System.Threading.Tasks.Task ShowUpgrade()
        {
            string link = await ((AchievementBannerViewModel)ViewModel).GetUpgradeLinkAsync();
            // A null or empty link leaves nothing to open, so the click does nothing.
            if (string.IsNullOrEmpty(link))
            {
                return;
            }

            try
            {
                // Starting a process with a URL opens it with the system's default handler.
                System.Diagnostics.Process.Start(link);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                //No browser installed
            }
        }

        async void AchievementBannerContainer_Click(object sender, RoutedEventArgs e)
        {
            ((AchievementBannerViewModel)ViewModel).TrackBannerClick();
            if (((AchievementBannerViewModel)ViewModel).PromoUnlocked)
            {
                await ShowUpgrade();
            }
            else
            {
                App.Current.ShowAchievements();
            }
        }

        void AchievementBannerContainer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (AchievementBannerContainer.IsVisible && !DisableAchievementBar)
            {
                ((AchievementBannerViewModel)ViewModel).TrackBannerView();
            }
        }
    }
}
