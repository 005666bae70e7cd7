/*
 * Asks the user to re-enter a password before an export and hands it to the view model for
 * checking. Typing keeps a placeholder hint in sync, enables Continue once eight characters exist
 * and clears any earlier error; Continue or Enter runs the check.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.ViewModels.Client.Settings.Export;


namespace ObroRia.App.Pages.Client.Export
{
    /// <summary>
    /// Interaction logic for ExportConfirmPasswordPage.xaml
    /// </summary>
    public partial class ExportConfirmPasswordPage : Page
    {
        public ExportConfirmPasswordPage()
        {
            InitializeComponent();
        }

        private ExportConfirmPasswordViewModel ViewModel => DataContext as ExportConfirmPasswordViewModel;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            PasswordBox.Focus();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the box is empty, and visibility is written only when it
            // must change.
            if (PasswordBox.Password.Length == 0 && PasswordBoxHintText.Visibility != Visibility.Visible)
            {
                PasswordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (PasswordBox.Password.Length > 0 && PasswordBoxHintText.Visibility == Visibility.Visible)
            {
                PasswordBoxHintText.Visibility = Visibility.Hidden;
            }

            // With 7 characters Continue stays disabled, and with 8 it is enabled; the Enter
            // handler also depends on this.
            ContinueButton.IsEnabled = PasswordBox.SecurePassword.Length >= 8;

            // Any edit clears the error flag left by a failed confirmation.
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
            // The password is disposed once the check finishes, whether it passes or fails.
            using (DisposableString password = PasswordBox.DisposablePassword())
            {
                if (ViewModel.ConfirmPassword(password) == false)
                {
                    // Selecting the rejected text lets the next keystroke replace it.
                    PasswordBox.SelectAll();
                    PasswordBox.Focus();
                }
            }
        }

        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && PasswordBox.IsKeyboardFocused && ContinueButton.IsEnabled)
            {
                ConfirmPassword();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow returns null when the page has no hosting window, so nothing closes then.
            Window.GetWindow(this)?.Close();
        }
    }
}
