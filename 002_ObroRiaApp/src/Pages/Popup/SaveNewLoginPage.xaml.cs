/*
 * Popup that offers to save a new login item, opened from an owner window that stays hidden
 * meanwhile. Both buttons are guarded by a one-way closing flag and finish inside animation
 * callbacks: Cancel restores the owner at this popup's position, Save records the item and closes
 * both windows.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Pages.Shared;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Pages.Popup
{
    /// <summary>
    /// Interaction logic for SaveNewLoginPage.xaml
    /// </summary>
    public partial class SaveNewLoginPage : LoginPopupPageBase
    {
        /// <summary>
        /// The window that opened this popup; it is shown again on cancel and closed after saving.
        /// </summary>
        private readonly Window _ownerWindow;
        private bool _isClosing;

        private RememberLoginViewModel ViewModel => DataContext as RememberLoginViewModel;

        protected override Image ImageControlElement => ImageControl;

        protected override Controls.AnimationPlayer SmokePlayerElement => SmokePlayer;

        public SaveNewLoginPage(LoginItem item, Window owner)
        {
            InitializeComponent();
            ViewModel.LoginItem = item;
            _ownerWindow = owner;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            // The owner is moved to where the popup sits before being shown, so it reappears in
            // place of the popup; GetWindow is read before Close, while the page is still hosted.
            PlayForgetAnimation(() =>
            {
                var currentWindow = GetWindow();
                _ownerWindow.Left = currentWindow.Left;
                _ownerWindow.Top = currentWindow.Top;
                _ownerWindow.Show();
                Close();
            });
        }

        private void RememberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            ViewModel.RememberCommand.Execute(null);
            PlayRememberAnimation(() =>
            {
                // Closing happens only after the remember animation ends, and the owner is closed
                // too because saving ends the whole flow.
                Close();
                _ownerWindow.Close();
            });
        }

        private Window GetWindow()
        {
            return Window.GetWindow(this);
        }
    }
}
