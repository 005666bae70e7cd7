/*
 * Reuses one popup window for several login and vault prompts. Each public method puts a new page
 * in MainFrame and sets the window size in device-independent units. UpdateLogin is the only one
 * that limits the height and sizes it to the content. Pages report back through the PopupCallback
 * routed command, which raises PopupCallbackEvent for whoever opened the popup.
 */
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.App.Pages.Popup;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow
    {
        /// <summary>
        /// Raised with EventArgs.Empty, so it only signals that the page's command ran and carries
        /// no result.
        /// </summary>
        public event System.EventHandler PopupCallbackEvent;
        public PopupWindow()
        {
            this.InitializeComponent();
        }

        public void AddNewLogin(LoginItem item)
        {
            var page = new RememberLoginPage(item);
            MainFrame.Content = page;
            Width = 587.0;
            Height = 230.0;
        }

        /// <summary>
        /// Width stays fixed while the height follows the page up to 470. The other methods never
        /// reset MaxHeight, so the cap stays in place if this window is reused.
        /// </summary>
        public void UpdateLogin(List<LoginItem> oldItems, LoginItem newItem)
        {
            var page = new UpdateLoginPage(oldItems, newItem);
            MainFrame.Content = page;
            Width = 587.0;
            MaxHeight = 470.0;
            SizeToContent = SizeToContent.Height;
        }

        public void SaveAsNewLogin(LoginItem item, Window owner)
        {
            // The owner window is handed to the page, not set as this popup's Owner.
            var page = new SaveNewLoginPage(item, owner);
            MainFrame.Content = page;
            Width = 587.0;
            Height = 220.0;

        }

        public void UnlockVault()
        {
            var page = new UnlockVaultPage();
            MainFrame.Content = page;
            Width = 587.0;
            Height = 238.0;
        }

        public void ConfirmLogout()
        {
            var page = new ConfirmLogoutPage();
            MainFrame.Content = page;
            Width = 575.0;
            Height = 208.0;
        }

        public void ConfirmDelete(VaultItem item)
        {
            var page = new ConfirmDeletePage(item);
            MainFrame.Content = page;
            Width = 485.0;
            Height = 188.0;
        }

        public void ConfirmMultiDelete(int count)
        {
            // Only the count reaches the page, not the items themselves.
            var page = new ConfirmMultiDeletePage(count);
            MainFrame.Content = page;
            Width = 485.0;
            Height = 188.0;

        }
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Handles the Executed event of the routed command a hosted page invokes and turns it into
        /// the plain .NET event above.
        /// </summary>
        private void PopupCallback_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            PopupCallbackEvent?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
