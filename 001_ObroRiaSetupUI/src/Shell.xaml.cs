using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Services;
using ObroRia.Setup.UI.ViewModels;
using ObroRia.App.Services;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : Window
    {
        /// <summary>
        /// Null when DataContext is not a MainViewModel.
        /// </summary>
        public MainViewModel ViewModel => DataContext as MainViewModel;

        public Shell()
        {
            InitializeComponent();
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            // Pages hosted in the content area inherit this DataContext, so every view shares this
            // one MainViewModel instance.
            DataContext = new MainViewModel();
        }

        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
#if DEBUG
            System.Diagnostics.Debugger.Launch();
#endif
            Logger.Log(e.Exception.Message);
        }

        private void Shell_SourceInitialized(object sender, EventArgs e)
        {

            // SourceInitialized is the first point at which the native window handle exists.
            WindowSizing.WindowInitialized(this);
        }

        public void ResumeInstall()
        {
            ViewModel.ResumeInstall();
        }

        /// <summary>
        /// The progress page is shown before the update starts so it is in place while the update
        /// runs.
        /// </summary>
        public void SilentUpdate()
        {
            Navigate<Views.UpdateProgressView>();

            ViewModel.Update();
        }

        public void Navigate<T>()
            where T : UserControl, new()
        {
            page.Content = new T();
        }

        private void minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Maximize and restore buttons swap visibility so that only the one matching the current
        /// state is shown.
        /// </summary>
        private void maximize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Maximized;
            maximizeBtn.Visibility = Visibility.Collapsed;
            restoreBtn.Visibility = Visibility.Visible;
        }

        private void restoreDown_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Normal;
            maximizeBtn.Visibility = Visibility.Visible;
            restoreBtn.Visibility = Visibility.Collapsed;
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Exit(ActionResult.UserExit);
        }

        /// <summary>
        /// Closing the window and the close button both end the session with UserExit.
        /// </summary>
        private void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ViewModel.Exit(ActionResult.UserExit);
        }
    }
}
