/*
 * Code-behind for the vault unlock page, which supplies its named controls to UnlockVaultPageBase,
 * where the unlock behaviour lives. While the page is loaded it listens to the main window's
 * activation events. When the window loses focus, the typed password is cleared. When it regains
 * focus, the caret returns to the password box. The handlers are added after the base load work
 * and removed after the base unload work.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ObroRia.App.Controls;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Messages;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Shared;
using ObroRia.App.Pages.Shared;
using Button = System.Windows.Controls.Button;
using ListViewItem = System.Windows.Controls.ListViewItem;
using Page = System.Windows.Controls.Page;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    ///     Interaction logic for UnlockVaultPage.xaml
    /// </summary>
    public partial class UnlockVaultPage : UnlockVaultPageBase
    {
        protected override UnlockVaultViewModelBase ViewModel => DataContext as UnlockVaultViewModelBase;
        protected override AnimationPlayer AnimationPlayerElement => AnimationPlayer;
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
            // Each load adds the handlers again, so removing them on unload is what keeps them
            // from piling up when the page is shown more than once.
            Application.Current.MainWindow.Activated += MainWindow_Activated;
            Application.Current.MainWindow.Deactivated += MainWindow_Deactivated;
        }

        private void MainWindow_Deactivated(object sender, EventArgs e)
        {
            // Clearing on deactivation means a typed password does not stay in the box while
            // another window has focus.
            PasswordBoxElement.Clear();
        }

        private void MainWindow_Activated(object sender, EventArgs e)
        {
            PasswordBoxElement.Focus();
        }

        protected override void PageUnloaded(object sender, RoutedEventArgs e)
        {
            base.PageUnloaded(sender, e);
            // Application.Current or its main window can be null while the application shuts down,
            // and in that case the removal is skipped.
            var mainWindow = Application.Current?.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.Activated -= MainWindow_Activated;
                mainWindow.Deactivated -= MainWindow_Deactivated;
            }
        }
    }
}
