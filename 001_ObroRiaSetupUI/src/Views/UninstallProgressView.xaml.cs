/*
 * Shows uninstall progress through an animated progress bar. Its close button fades an image out
 * and then exits the setup with a user-exit result.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Events;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ObroRia.Setup.UI.Assets;
using ObroRia.Setup.UI.Services;


namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for UninstallProgressView.xaml
    /// </summary>
    public partial class UninstallProgressView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public UninstallProgressView()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(UninstallProgressView_Loaded);

        }

        void UninstallProgressView_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribes on Loaded, when DataContext is expected to supply the view model.
            ViewModel.InstallationProgress += new EventHandler<InstallationEventArgs>(ViewModel_InstallationProgress);
        }

        void ViewModel_InstallationProgress(object sender, InstallationEventArgs e)
        {
            // Each update is marshalled to the UI thread. It then replaces any running bar
            // animation, starting from the bar's current value and heading toward e.Percentage
            // over e.Duration.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                DoubleAnimation animation = new DoubleAnimation(e.Percentage, e.Duration);
                progressBar.BeginAnimation(ProgressBar.ValueProperty, animation, HandoffBehavior.SnapshotAndReplace);
            }));
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // The fade and the timer share the same six seconds, so the exit happens just as the
            // sadBear image becomes fully transparent.
            goodbyeButton.Content = Strings.GoodbyeClosing;
            DoubleAnimation animation = new DoubleAnimation(0.0, TimeSpan.FromSeconds(6));
            sadBear.BeginAnimation(UIElement.OpacityProperty, animation);
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(6);
            timer.Tick += (s, args) =>
            {
                // Exit runs on the first tick, and the timer is then stopped so the tick cannot
                // fire again.
                ViewModel.Exit(ActionResult.UserExit);
                timer.Stop();
            };
            timer.Start();
            
        
        }

    }
}
