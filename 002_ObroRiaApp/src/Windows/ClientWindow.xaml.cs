/*
 * Hosts the main client window with the same borderless minimize, maximize and restore handling as
 * the other windows, and forwards vault-item, update-notes and feedback requests to a
 * ClientWindowViewModel. It guards navigation and closing against unsaved changes, which it asks
 * of the HomePage only when MainFrame is showing one. It also tracks whether MainFrame's menu is
 * loaded. It holds at most one action to run the next time the menu loads, and drops that action
 * if the menu unloads first.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using ObroRia.App.Pages.Client;
using ObroRia.App.Services;
using ObroRia.Models;
using ObroRia.Models.VaultItems;
using ObroRia.Services;
using static ObroRia.App.Services.WindowSizing;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Windows
{
    public partial class ClientWindow : Window
    {
        #region Properties

        /// <summary>
        /// Null when the DataContext is not a ClientWindowViewModel; the public forwarding methods
        /// below then throw a NullReferenceException, so the DataContext must be set before they
        /// are called.
        /// </summary>
        private ClientWindowViewModel ViewModel
        {
            get { return DataContext as ClientWindowViewModel; }
        }

        public bool IsMenuLoaded { get; private set; }

        /// <summary>
        /// Runs once, on the next MenuLoaded, and is then cleared; assigning it again replaces any
        /// action already queued.
        /// </summary>
        public Action QueuedUnlockAction { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Registered with the bubbling strategy, so a Navigating event raised on an element inside
        /// the window travels up through its ancestors to the window.
        /// </summary>
        public static readonly RoutedEvent NavigatingEvent = EventManager.RegisterRoutedEvent("Navigating", RoutingStrategy.Bubble, typeof(NavigatingRoutedEventHandler), typeof(ClientWindow));

        public event NavigatingRoutedEventHandler Navigating
        {
            add { AddHandler(NavigatingEvent, value); }
            remove { RemoveHandler(NavigatingEvent, value); }
        }

        public class NavigatingRoutedEventArgs : RoutedEventArgs
        {
            public bool Cancel { get; set; }

            /// <summary>
            /// Setting RoutedEvent here lets a raiser pass a fresh instance straight to RaiseEvent
            /// and read Cancel once that call returns; Cancel starts false, so navigation goes
            /// ahead unless a handler sets it.
            /// </summary>
            public NavigatingRoutedEventArgs()
            {
                RoutedEvent = NavigatingEvent;
                Cancel = false;
            }
        }

        public delegate void NavigatingRoutedEventHandler(object sender, NavigatingRoutedEventArgs e);

        #endregion

        public ClientWindow()
        {
            InitializeComponent();

            // On activation a minimized window is restored and given focus; WindowState is set
            // directly rather than through NormalState, so the button pair is updated only if
            // Window_SizeChanged runs.
            Activated += (s, e) =>
            {
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Focus();
            };
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    NormalState();
                    break;
                case WindowState.Minimized:
                    Minimize();
                    break;
                case WindowState.Maximized:
                    Maximize();
                    break;
            }
        }

        private void minimize_Click(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        private void maximize_Click(object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        private void restoreDown_Click(object sender, RoutedEventArgs e)
        {
            NormalState();
        }

        private void NormalState()
        {
            WindowState = WindowState.Normal;
            maximizeBtn.Visibility = Visibility.Visible;
            restoreBtn.Visibility = Visibility.Collapsed;
        }

        private void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Maximize()
        {
            WindowState = WindowState.Maximized;
            maximizeBtn.Visibility = Visibility.Collapsed;
            restoreBtn.Visibility = Visibility.Visible;
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            WindowInitialized(this);
        }

        /// <summary>
        /// The view model navigates MainFrame to the window's first page once the frame exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.LoadCommand.Execute(null);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.UnloadCommand.Execute(null);
        }

        public void OpenUpdateNotes()
        {
            ViewModel.ShowUpdateNotes();
        }

        public void EditVaultItem(VaultItem item)
        {
            ViewModel.EditVaultItem(item);
        }

        public void CreateVaultItem(MenuItemType type)
        {
            ViewModel.CreateVaultItem(type);
        }

        /// <summary>
        /// Returns true only when MainFrame is showing a HomePage and that page reports unsaved
        /// changes; any other content, or none, returns false so nothing is blocked.
        /// </summary>
        public bool CheckForUnsavedChanges()
        {
            var homePage = MainFrame.Content as HomePage;
            if (homePage != null)
            {
                return homePage.CheckForUnsavedChanges();
            }

            return false;
        }

        private void MainFrame_MenuLoaded(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops it bubbling further. The queued action runs before
            // the queue is cleared, so if that action queues another one during its run, the new
            // one is discarded.
            e.Handled = true;
            IsMenuLoaded = true;
            QueuedUnlockAction?.Invoke();
            QueuedUnlockAction = null;
        }

        private void MainFrame_MenuUnloaded(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            // Clearing the queue here means an action queued before the menu unloaded is never run
            // by a later load.
            IsMenuLoaded = false;
            QueuedUnlockAction = null;
        }

        private void SendFeedbackCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.SendFeedback();
        }

        private void Window_Navigating(object sender, NavigatingRoutedEventArgs e)
        {
            // A true result from CheckForUnsavedChanges cancels the navigation, and handling the
            // event keeps it from bubbling past the window.
            e.Cancel = CheckForUnsavedChanges();
            e.Handled = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing can still be cancelled at this point, so unsaved changes in a shown HomePage
            // keep the window open.
            e.Cancel = CheckForUnsavedChanges();
        }
    }

}
