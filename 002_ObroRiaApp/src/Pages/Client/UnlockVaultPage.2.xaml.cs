/*
 * Code-behind for the unlock-vault page. It hands its view model and named controls to the base
 * class through overrides, and the base class drives the shared unlock behaviour with them. In
 * addition to the base load and unload handling, it runs the view model's ActivatedCommand each
 * time the client window is activated while the page is loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObroRia.App.Commands;
using ObroRia.App.Controls;
using ObroRia.App.Extensions;
using ObroRia.App.Pages.Shared;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Shared;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for UnlockVaultPage.xaml
    /// </summary>
    public partial class UnlockVaultPage
    {
        /// <summary>
        /// The view model is read from DataContext as the shared unlock base type; a DataContext of
        /// any other type gives null.
        /// </summary>
        protected override UnlockVaultViewModelBase ViewModel
        {
            get
            {
                return DataContext as UnlockVaultViewModelBase;
            }
        }
        /// <summary>
        /// These overrides give the base class this page's animation player, caps-lock indicator,
        /// password box and hint text, and settings popup and list.
        /// </summary>
        protected override AnimationPlayer AnimationPlayerElement
        {
            get
            {
                return AnimationPlayer;
            }
        }
        protected override Grid CapsLockElement
        {
            get
            {
                return CapsLock;
            }
        }
        protected override PasswordBox PasswordBoxElement
        {
            get
            {
                return PasswordBox;
            }
        }
        protected override TextBlock PasswordBoxHintTextElement
        {
            get
            {
                return PasswordBoxHintText;
            }
        }
        protected override Popup SettingsPopupElement
        {
            get
            {
                return SettingsPopup;
            }
        }
        protected override ListView SettingsListViewElement
        {
            get
            {
                return SettingsListView;
            }
        }

        public UnlockVaultPage()
        {
            InitializeComponent();
        }

        protected override void PageLoaded(object sender, RoutedEventArgs e)
        {
            // Base loading runs first, and the activation hook is added after it.
            base.PageLoaded(sender, e);

            // When there is no client window, no hook is added and ActivatedCommand is never run
            // from this page.
            ClientWindow clientWindow = ((App)Application.Current).ClientWindow;
            if (clientWindow != null)
            {
                // The handler is added on load and removed on unload, so loads and unloads that
                // alternate never stack more than one handler.
                clientWindow.Activated += UnlockVaultPage_Activated;
            }
        }

        private void UnlockVaultPage_Activated(object sender, EventArgs e)
        {
            ViewModel.ActivatedCommand.Execute(null);
        }

        protected override void PageUnloaded(object sender, RoutedEventArgs e)
        {
            // Base unloading runs first, then the same ClientWindow lookup as in PageLoaded is
            // used to remove the handler.
            base.PageUnloaded(sender, e);
            ClientWindow clientWindow = ((App)Application.Current).ClientWindow;
            if (clientWindow != null)
            {
                clientWindow.Activated -= UnlockVaultPage_Activated;
            }
        }
    }
}
