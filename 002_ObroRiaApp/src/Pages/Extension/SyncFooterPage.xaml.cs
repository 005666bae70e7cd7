/*
 * Code-behind for the extension's sync footer, connecting clicks and visibility changes to
 * SyncFooterViewModel. Each time the page becomes visible it refreshes sync info and, for trial
 * accounts, starts a fade animation on the upgrade button, which stops when the mouse enters the
 * button. The upgrade and banner buttons share OpenUpgradePage, which asks the view model for a
 * link and opens it through the shell. Banner clicks and banner views are reported through the
 * view model's tracking calls.
 */
using ObroRia.Common;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Messages;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Timer = System.Threading.Timer;

namespace ObroRia.App.Pages.Extension
{
    public partial class SyncFooterPage
    {
        /// <summary>
        /// Kept in a field so the hover handler can stop the storyboard begun here; it stays null
        /// until a trial visibility change finds the resource.
        /// </summary>
        private Storyboard UpgradeFadeStoryboard;

        private ObroRia.ViewModels.Shared.SyncFooterViewModel ViewModel => DataContext as ObroRia.ViewModels.Shared.SyncFooterViewModel;

        public SyncFooterPage()
        {
            InitializeComponent();
            // Runs right after InitializeComponent, so the DataContext must already be set by the
            // XAML at this point.
            ViewModel.IsExtension = true;
        }

        private void SyncFooterPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the page becomes visible, not when it is hidden.
            if (e.NewValue is bool visibility && visibility)
            {
                ViewModel?.UpdateSyncInfoCommand.Execute(null);
                if (ViewModel.IsTrial)
                {
                    UpgradeFadeStoryboard = TryFindResource("UpgradeFadeAnimation") as Storyboard;
                    // Begun as controllable so that Stop on the same UpgradeButton can halt it
                    // later.
                    UpgradeFadeStoryboard?.Begin(UpgradeButton, true);
                }
            }
        }

        private void UpgradeButton_MouseEnter(object sender, MouseEventArgs e)
        {
            UpgradeFadeStoryboard?.Stop(UpgradeButton);
        }

        private async Task OpenUpgradePage()
        {
            // A null or empty link ends the method without opening anything.
            string url = await ViewModel.GetUpgradeLinkAsync();
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                // Passing a URL hands it to the shell, which opens it in the default handler.
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                // No case if user does not wish to open in their browser
            }
        }

        private async void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            await OpenUpgradePage();
        }

        private async void AchievementUpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            // Tracking runs before the link is fetched, so the click is counted even when no link
            // comes back.
            ViewModel.TrackBannerClick();
            await OpenUpgradePage();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseLargeAchievementBanner();
        }

        private async void ProgressButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TrackBannerClick();
            // An unlocked promo goes straight to the upgrade link; otherwise the achievements view
            // is shown.
            if (ViewModel.PromoUnlocked)
            {
                await OpenUpgradePage();
            }
            else
            {
                App.Current.ShowAchievements();
            }
        }

        private void ShowAchievementsButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TrackBannerClick();
            App.Current.ShowAchievements();
        }

        private void SmallAchievementBanner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads the banner's current IsVisible, so a view is tracked each time it becomes
            // shown and hiding is ignored.
            if (SmallAchievementBanner.IsVisible)
            {
                ViewModel.TrackBannerView();
            }
        }

        private void LargeAchievementBanner_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Same rule as the small banner: only a change to visible counts as a view.
            if (LargeAchievementBanner.IsVisible)
            {
                ViewModel.TrackBannerView();
            }
        }
    }
}
