/*
 * Code-behind for a footer that shows sync information. While the page is loaded, a timer runs the
 * view model's update-sync command at once and then every 60 seconds. The feedback button opens
 * the view model's link.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.App.Commands;
using ObroRia.App.Helpers;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for SyncFooterPage.xaml
    /// </summary>
    public partial class SyncFooterPage : Page
    {
        private SyncFooterViewModel ViewModel
        {
            get
            {
                return DataContext as SyncFooterViewModel;
            }
        }

        private Timer UpdateSyncTimer;

        public SyncFooterPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // A due time of 0 fires at once, and 60000 ms gives one run a minute. The callback
            // runs on a thread-pool thread, so it uses Dispatcher.Invoke, because DataContext can
            // only be read on the UI thread.
            UpdateSyncTimer = new Timer((state) =>
            {
                Dispatcher.Invoke(() =>
                {
                    ViewModel?.UpdateSyncInfoCommand.Execute(null);
                });
            }, null, 0, 60000);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing the timer stops further callbacks, and the next load creates a new timer.
            UpdateSyncTimer.Dispose();
        }

        private void FeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to start the link, including a null or malformed value, is caught,
                // so the click then does nothing.
                Process.Start(ViewModel.FeedbackLink);
            }
            catch (Exception)
            {
                // ignore
            }
        }

        private async void ManualSyncRequest_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }
    }
}
