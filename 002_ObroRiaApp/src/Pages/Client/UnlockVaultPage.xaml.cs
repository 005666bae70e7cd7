/*
 * Supplies the page's named XAML controls to a shared base page through overrides. While loaded,
 * it listens to the client window's Activated event, so each time the window regains focus the
 * view model's activated command runs and focus returns to the password box. PageLoaded subscribes
 * and PageUnloaded unsubscribes, both skipping a null client window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObroRia.App.Pages.Shared;
using ObroRia.App.Resources;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for UnlockVaultPage.xaml
    /// </summary>
    public partial class UnlockVaultPage
    {
        /// <summary>
        /// Gets the view model for the page.
        /// </summary>
        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModelBase;

        protected override Controls.AnimationPlayer AnimationPlayerElement => AnimationPlayer;

        protected override Grid CapsLockElement => CapsLock;

        protected override PasswordBox PasswordBoxElement => PasswordBox;

        protected override TextBlock PasswordBoxHintTextElement => PasswordBoxHintText;

        protected override System.Windows.Controls.Primitives.Popup SettingsPopupElement => SettingsPopup;

        protected override ListView SettingsListViewElement => SettingsListView;

        public UnlockVaultPage()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(object sender, RoutedEventArgs e)
        {
            base.PageLoaded(sender, e);

            var clientWindow = App.Current.ClientWindow;
            if (clientWindow != null)
            {
                // Must be paired with the removal in PageUnloaded, or the window keeps a reference
                // to this page and a later load adds a second handler.
                clientWindow.Activated += UnlockVaultPage_Activated;
            }
        }

        private void UnlockVaultPage_Activated(object sender, EventArgs e)
        {
            ViewModel.ActivatedCommand.Execute(null);
            // Queued rather than run inline, so focus moves only after the current activation
            // event has finished.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Focus();

                PasswordBoxElement.Focus();
                // Caps Lock may have been toggled while the window was inactive, so its state is
                // checked again.
                CheckCapsLockState();
            }));
        }

        /// <summary>
        /// The page was unloaded
        /// </summary>
        /// <param name="sender">The triggering object</param>
        /// <param name="e">The Arguments</param>
        protected override void PageUnloaded(object sender, RoutedEventArgs e)
        {
            base.PageUnloaded(sender, e);

            var clientWindow = App.Current.ClientWindow;
            if (clientWindow != null)
            {
                clientWindow.Activated -= UnlockVaultPage_Activated;
            }
        }
    }
}
