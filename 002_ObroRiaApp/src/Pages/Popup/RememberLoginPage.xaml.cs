/*
 * Popup that offers to remember a login item passed to its view model. Each of its three buttons
 * sets a one-way closing flag, may run a view-model command, and then starts one of the base
 * class's closing animations.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.App.Pages.Shared;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Pages.Popup
{
    /// <summary>
    /// Interaction logic for RememberLoginPage.xaml
    /// </summary>
    public partial class RememberLoginPage : LoginPopupPageBase
    {
        /// <summary>
        /// Set by the first button click and never cleared, so clicks during the closing animation
        /// are ignored and no command runs twice.
        /// </summary>
        private bool _isClosing;

        private RememberLoginViewModel ViewModel => DataContext as RememberLoginViewModel;

        protected override Image ImageControlElement => ImageControl;

        protected override Controls.AnimationPlayer SmokePlayerElement => SmokePlayer;

        public RememberLoginPage()
        {
            InitializeComponent();
        }

        public RememberLoginPage(LoginItem item)
            : this()
        {
            ViewModel.LoginItem = item;
        }

        private void ForgetButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            // Forget only animates away; unlike the other two buttons it runs no view-model
            // command.
            PlayForgetAnimation();
        }

        private void NeverRememberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            // The command runs before the animation starts, so the choice is recorded even while
            // the popup is still animating out.
            ViewModel.NeverRememberCommand.Execute(null);
            PlayForgetAnimation();
        }

        private void RememberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
                return;
            _isClosing = true;

            ViewModel.RememberCommand.Execute(null);
            PlayRememberAnimation();
        }
    }
}
