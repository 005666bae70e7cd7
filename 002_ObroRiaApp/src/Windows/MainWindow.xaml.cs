/*
 * Keeps a single window alive across uses, hiding it where a close would destroy it. Deactivation
 * hides it at once and starts a 30-second timer, which reactivation stops. If the timer runs out,
 * the view model's disappear command runs. A closing flag tells a real close request, which gets
 * cancelled, apart from the hide that follows it.
 */
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Messages;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using VMs = ObroRia.ViewModels.Extension.MainWindowViewModel;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly TimeSpan STAY_OPEN = TimeSpan.FromSeconds(30.0d);

        private VMs ViewModel =>
            DataContext as VMs;

        private DispatcherTimer CloseTimer;

        public MainWindow()
        {
            InitializeComponent();

            // This DispatcherTimer constructor starts the timer, so IsEnabled is cleared to keep
            // it idle until CloseAndKeepState starts it. Its tick calls this class's Close, which
            // hides the window instead of destroying it.
            CloseTimer = new DispatcherTimer(STAY_OPEN,
                DispatcherPriority.Normal, (s, e) => Close(), Dispatcher)
            {
                IsEnabled = false
            };
        }


        public void SetVaultItemQuery(string query)
        {
            ViewModel.Query = query;
        }

        public string GetVaultItemQuery()
        {
            return ViewModel.Query;
        }


        private string queuedQuery;
        private bool closing;


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.LoadCommand.Execute(queuedQuery);
            queuedQuery = null;
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel?.UnloadCommand.Execute(null);
        }

        /// <summary>
        /// Replaces the base Close only for callers that hold the window as a MainWindow. It is
        /// skipped while a real close is already being turned into a hide.
        /// </summary>
        public new void Close()
        {
            CloseTimer?.Stop();

            if (!closing)
            {
                HandleWindowClose();
            }
        }

        public void CloseAndKeepState()
        {
            Hide();
            CloseTimer?.Start();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            closing = true;
            // Cancelling keeps the window and its view model for reuse.
            e.Cancel = true;

            HandleWindowClose();
        }

        private void HandleWindowClose()
        {
            ViewModel.OnDisappearCommand.Execute(null);
            Hide();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            CloseAndKeepState();
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            CloseTimer?.Stop();

            ViewModel?.OnAppearCommand.Execute(queuedQuery);
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Hide in HandleWindowClose raises this change. Clearing the flag here lets later
            // Close calls run again.
            if (closing && Visibility == Visibility.Hidden)
            {
                closing = false;
            }
        }
    }
}
