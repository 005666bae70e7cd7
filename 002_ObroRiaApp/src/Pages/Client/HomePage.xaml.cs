using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.Models;
using ObroRia.App.Pages.Client.Achievements;
using ObroRia.App.Pages.Client.Settings;
using ObroRia.ViewModels.Client;
using Action = System.Action;
using MenuItem = ObroRia.Models.MenuItem;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage
    {
        private HomePageViewModel ViewModel => DataContext as HomePageViewModel;

        /// <summary>
        /// Holds the trial-ended modal until the window is activated. Only one is held, so a later
        /// event replaces the earlier one.
        /// </summary>
        private Action QueuedForFocus;

        public HomePage()
        {
            InitializeComponent();
        }

        /// <returns>If the DetailFrame is a VaultItemListPage, returns CheckForUnsavedItems thereof, otherwise returns false.
        ///
        /// This method is called when the main app window tries to close, so as such is carefully independent of any other components of the window being non-null</returns>
        public bool CheckForUnsavedChanges()
        {
            if(DetailFrame.Content is VaultItemListPage vaultItemListPage)
            {
                return vaultItemListPage.CheckForUnsavedChanges();
            }

            return false;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Without the App or its client window, the page leaves the window limits unchanged,
            // starts no websocket server and loads nothing.
            if (!(Application.Current is App app)
                || app.ClientWindow == null)
            {
                return;
            }

            var window = app.ClientWindow;
            window.MaxWidth = Double.PositiveInfinity;

            // At this point the user is logged in, so allow them to resize the window to whatever they want
            window.MaxHeight = Double.PositiveInfinity;
            // Logged-in users can resize freely, but never below 1000 wide.
            window.MinWidth = 1000;
            window.ResizeMode = ResizeMode.CanResize;

            app.StartWebsocketServer();

            ViewModel.TrialEnded += ViewModel_TrialEnded;

            ViewModel.LoadCommand.Execute(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadCommand.Execute(null);
            ViewModel.TrialEnded -= ViewModel_TrialEnded;
        }

        private void ViewModel_TrialEnded(object sender, EventArgs e)
        {
            Action showTrialEndedModal = () =>
            {
                OverlayFrame.Content = new OverlayPage();
                ViewModel.TrialEndedModalShown(); // mark Trial Ended modal as having had been shown
            };

            if (App.Current.ClientWindow.IsActive)
            {
                this.Dispatcher.BeginInvoke(showTrialEndedModal);
            }
            else
            {
                // if the window isn't focused, wait to activate it before pointing out that the trial has ended
                QueuedForFocus = showTrialEndedModal;
                // Each TrialEnded raised while the window is inactive adds one more Activated
                // handler.
                App.Current.ClientWindow.Activated += ShowTrialEndedModal;
            }
        }

        private void ShowTrialEndedModal(object sender, EventArgs e)
        {
            // Null when an earlier handler already showed the modal; this run then only
            // unsubscribes.
            if (QueuedForFocus != null)
            {
                this.Dispatcher.BeginInvoke(QueuedForFocus);
                QueuedForFocus = null;
            }

            App.Current.ClientWindow.Activated -= ShowTrialEndedModal;
        }

        private void ShowVaultItemList()
        {
            // Keeping the existing list page keeps its state, including the unsaved changes that
            // CheckForUnsavedChanges looks at.
            if (!(DetailFrame.Content is VaultItemListPage))
            {
                DetailFrame.Content = new VaultItemListPage();
            }
        }

        private void MenuItemSelected_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!(e.Parameter is MenuItem menuItem))
            {
                return;
            }

            ShowVaultItemList();

            ViewModel?.SetVaultItemFilterCommand.Execute(menuItem);
        }

        private void LockVault_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.LockVaultCommand.Execute(e.Parameter);
        }

        private void ShowSettingsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Replacing the list page means CheckForUnsavedChanges returns false while settings
            // are shown.
            DetailFrame.Content = new SettingsMenuPage();
        }

        private void ShowAchievementsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DetailFrame.Content = new Achievements.AchievementsPage();
        }
    }
}
