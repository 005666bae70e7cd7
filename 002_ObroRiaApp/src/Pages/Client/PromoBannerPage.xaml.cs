/*
 * Forwards the banner page's load, close and action-button events to the PromoBannerViewModel in
 * its DataContext; the action button records a click and opens the link only when an upgrade link
 * comes back.
 */
using ObroRia.ViewModels.Client;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client
{
    public partial class PromoBannerPage : Page
    {
        PromoBannerViewModel ViewModel => DataContext as PromoBannerViewModel;

        public PromoBannerPage()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.ViewModel.CloseBanner();
        }

        private async void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // ConfigureAwait(true) resumes on the UI thread, where the view-model calls below
            // continue.
            var url = await this.ViewModel.GetUpgradeLinkAsync().ConfigureAwait(true);
            // A null or empty link ends the handler with no click recorded.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            this.ViewModel.ClickBanner();
            try
            {
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // ignore this exception
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.ViewModel.LoadBanner();
        }
    }
}
