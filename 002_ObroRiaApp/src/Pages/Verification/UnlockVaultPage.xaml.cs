/*
 * Unlock page that hands its password box, caps lock grid, hint text and animation player to
 * UnlockVaultPageBase through overridden accessors, and supplies null for the settings popup and
 * list. While loaded it listens for its window's Activated event and runs the view model's
 * ActivatedCommand each time the window is activated. A successful login raises Unlocked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Verification;

namespace ObroRia.App.Pages.Verification
{
    /// <summary>
    /// Interaction logic for UnlockVaultPage.xaml
    /// </summary>
    public partial class UnlockVaultPage : UnlockVaultPageBase
    {
        /// <summary>
        /// Convenience accessor for casting the DataContext to a view model
        /// </summary>
        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModel;
        protected override Controls.AnimationPlayer AnimationPlayerElement => AnimationPlayer;
        protected override Grid CapsLockElement => CapsLock;
        protected override PasswordBox PasswordBoxElement => PasswordBox;
        protected override TextBlock PasswordBoxHintTextElement => PasswordBoxHintText;
        protected override System.Windows.Controls.Primitives.Popup SettingsPopupElement => null;
        protected override ListView SettingsListViewElement => null;

        private Window _pageWindow;
        /// <summary>
        /// Cached on the first non-null lookup, so unloading unsubscribes from the same window it
        /// subscribed to; a null result is looked up again on the next access.
        /// </summary>
        private Window PageWindow => _pageWindow ?? (_pageWindow = Window.GetWindow(this));

        public UnlockVaultPage()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(object sender, RoutedEventArgs e)
        {
            if(PageWindow != null)
                PageWindow.Activated += UnlockVaultPage_Activated;
            base.PageLoaded(sender, e);
        }

        protected override void PageUnloaded(object sender, RoutedEventArgs e)
        {
            if (PageWindow != null)
                PageWindow.Activated -= UnlockVaultPage_Activated;
            base.PageUnloaded(sender, e);
        }

        private void UnlockVaultPage_Activated(object sender, EventArgs e)
        {
            ViewModel.ActivatedCommand.Execute(null);   
        }

        /// <summary>
        /// Runs ActivatedCommand once on load, and clears keyboard focus only when the page has a
        /// window that isn't active; with no window the null falls back to true and focus is kept.
        /// </summary>
        private void UnlockVaultPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.ActivatedCommand.Execute(null);

            var window = Window.GetWindow(this);
            if(!(window?.IsActive ?? true))
                Keyboard.ClearFocus();
        }

        /// <summary>
        /// Raises Unlocked with empty arguments; with no subscribers nothing happens.
        /// </summary>
        protected override void SuccessLoginAction()
        {
            Unlocked?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Unlocked;
    }
}
