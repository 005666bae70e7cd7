/*
 * Shows update progress by animating a progress bar to each percentage the view model reports.
 * Each value is written to the log, and Cancel is forwarded to the view model.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Events;
using ObroRia.Setup.UI.Services;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for UpdateProgressView.xaml
    /// </summary>
    public partial class UpdateProgressView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public UpdateProgressView()
        {
            InitializeComponent();

            Loaded += UpdateProgressView_Loaded;
        }

        void UpdateProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes on Loaded, because ViewModel depends on DataContext.
            ViewModel.InstallationProgress += vm_InstallationProgress;
        }

        void vm_InstallationProgress(object sender, InstallationEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Every progress value is logged on the UI thread before the bar animates toward
                // it.
                Logger.Log(string.Format("[UPDATE]: {0}",e.Percentage));
                // This is all so complicated because the install progress is not smooth
                // This should smoothly update the progress
                DoubleAnimation animation = new DoubleAnimation(e.Percentage, e.Duration);
                progressBar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
            }));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is passed to the view model; this page does not navigate anywhere itself.
            ViewModel.Cancel();
        }

    }
}
