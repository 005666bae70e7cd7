/*
 * Shows install progress by animating a progress bar toward each percentage that the view model
 * reports. It also forwards Cancel to the view model.
 */
using ObroRia.Setup.UI.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for InstallProgressView.xaml
    /// </summary>
    public partial class InstallProgressView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public InstallProgressView()
        {
            InitializeComponent();
            Loaded += InstallProgressView_Loaded;
        }

        void InstallProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            // The subscription waits for Loaded because ViewModel is read from DataContext, which
            // is only expected once the view sits in its tree.
            ViewModel.InstallationProgress += vm_InstallationProgress;
        }

        void vm_InstallationProgress(object sender, InstallationEventArgs e)
        {
            // Progress events may arrive off the UI thread, so the update is marshalled onto the
            // view's dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // This is all so complicated because the install progress is not smooth
                // This should smoothly update the progress
                DoubleAnimation animation = new DoubleAnimation(e.Percentage, e.Duration);
                // SnapshotAndReplace starts from the bar's current animated value. For example, a
                // bar halfway from 40 to 50 that receives 70 animates from about 45 to 70 over
                // e.Duration.
                progressBar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
            }));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Cancel();
        }
    }
}
