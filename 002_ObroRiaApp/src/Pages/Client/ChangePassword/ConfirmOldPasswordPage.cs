/*
 * Asks for the current password before continuing. On load it restores the client window to normal
 * state, fixes its width at 800, caps its height at 620, turns off resizing and focuses the box.
 * Typing toggles the hint, enables Continue at 8 or more characters and clears the view model's
 * error flag. Continue or Return passes the password to the view model, and a false result selects
 * the text for retyping.
 */
using ObroRia.App.Extensions;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObroRia.App.Pages.Client.ChangePassword
{
    /// <summary>
    /// Interaction logic for ConfirmOldPasswordPage.xaml
    /// </summary>
    public partial class ConfirmOldPasswordPage
    {
        private ChangePasswordConfirmOldPasswordViewModel ViewModel => DataContext as ChangePasswordConfirmOldPasswordViewModel;

        public ConfirmOldPasswordPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var window = App.Current.ClientWindow;
            // Normal state is set before the size limits, so the limits apply to a restored window
            // rather than a maximized one.
            window.WindowState = WindowState.Normal;
            // Equal MinWidth and MaxWidth pin the width at 800.
            window.MinWidth = 800d;
            window.MaxWidth = 800d;
            window.MaxHeight = 620d;
            window.ResizeMode = ResizeMode.NoResize;
            passwordBox.Focus();
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (passwordBox.Password.Length == 0 && passwordBoxHintText.Visibility != Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (passwordBox.Password.Length > 0 && passwordBoxHintText.Visibility == Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Hidden;
            }

            // For example, seven characters leave Continue disabled.
            continueButton.IsEnabled = passwordBox.SecurePassword.Length >= 8;

            // HasError is written only when it is set.
            if (ViewModel.HasError)
            {
                ViewModel.HasError = false;
            }
        }

        private void Continue_Click(object sender, RoutedEventArgs e)
        {
            ConfirmPassword();
        }

        private void ConfirmPassword()
        {
            using (var password = passwordBox.DisposablePassword())
            {
                var result = ViewModel.ConfirmPassword(password);

                if (!result)
                {
                    // Selecting all lets the next keystroke replace the rejected password.
                    passwordBox.SelectAll();
                    passwordBox.Focus();
                }
            }
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            // This matches the button's enabled state, so Return cannot submit a short password.
            if (e.Key == Key.Return && passwordBox.IsKeyboardFocused && continueButton.IsEnabled)
            {
                ConfirmPassword();
            }
        }
    }
}
