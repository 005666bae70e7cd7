/*
 * Code-behind for a popup that offers to remember a login item. Each button plays an animation
 * from LoginPopupPageBase. The remember and never-remember choices run their view model command
 * and close the popup only inside the animation's completion callback. A shared _isClosing flag
 * lets the first click win, so any later click on any button is ignored.
 */
using System.Windows;
using ObroRia.App.Pages.Shared;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Pages.Popup
{
    /// <summary>
    ///     Interaction logic for RememberLoginPage.xaml
    /// </summary>
    public partial class RememberLoginPage : LoginPopupPageBase
    {
        /// <summary>
        /// The first button click sets this flag and nothing clears it, so the page reacts to one
        /// choice only.
        /// </summary>
        private bool _isClosing;

        private RememberLoginViewModel ViewModel => DataContext as RememberLoginViewModel;

        public RememberLoginPage()
        {
            InitializeComponent();
        }

        public RememberLoginPage(LoginItem item)
            : this()
        {
            // This relies on InitializeComponent, run by the chained constructor, having set a
            // RememberLoginViewModel as DataContext.
            ViewModel.LoginItem = item;
        }

        /// <summary>
        /// These hand the XAML-named elements to the base class, which plays its animations through
        /// them.
        /// </summary>
        protected override Controls.AnimationPlayer SmokePlayerElement => SmokePlayer;

        protected override System.Windows.Controls.Image ImageControlElement => ImageControl;

        private void ForgetButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
            {
                return;
            }

            _isClosing = true;
            // No callback is passed here, unlike the other two buttons, so no view model command
            // runs for Forget.
            PlayForgetAnimation();
        }

        private void NeverRememberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
            {
                return;
            }

            _isClosing = true;
            PlayForgetAnimation(() =>
            {
                ViewModel.NeverRememberCommand.Execute(null);
                Close();
            });
        }

        private void RememberButton_Click(object sender, RoutedEventArgs e)
        {
            if (_isClosing)
            {
                return;
            }

            _isClosing = true;
            PlayRememberAnimation(() =>
            {
                ViewModel.RememberCommand.Execute(null);
                Close();
            });
        }
    }
}
