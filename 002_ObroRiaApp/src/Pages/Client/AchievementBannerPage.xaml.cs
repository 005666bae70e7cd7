/*
 * Code-behind for a page that passes its button clicks and load and unload events to an
 * AchievementBannerViewModel taken from the page's DataContext. Each handler forwards to the view
 * model, and the upgrade button also opens the link that the view model returns.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client
{
    public partial class AchievementBannerPage : Page
    {
        private AchievementBannerViewModel ViewModel => DataContext as AchievementBannerViewModel;

        public AchievementBannerPage()
        {
            InitializeComponent();
            // This relies on the DataContext already being an AchievementBannerViewModel once
            // InitializeComponent has run; otherwise ViewModel is null and this line throws.
            ViewModel.IsExtension = false;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.CloseLargeAchievementBanner();
        }

        private void AchievementsButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TrackBannerClick();

            App.Current.ShowAchievements();
        }

        private async void UpgradeButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.TrackBannerClick();

            var url = await ViewModel.GetUpgradeLinkAsync();

            // A null or empty link ends the click quietly, after the click has already been
            // tracked.
            if (String.IsNullOrEmpty(url))
                return;

            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
                return;
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);

            // The view is tracked only if the banner is to be shown, checked after the load
            // command has been executed.
            if (ViewModel.ShouldShowLargeBanner)
                ViewModel.TrackBannerView();
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadCommand.Execute(null);
        }
    }
}
