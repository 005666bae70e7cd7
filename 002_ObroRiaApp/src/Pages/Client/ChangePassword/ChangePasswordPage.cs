/*
 * Runs a two-step password change: the new password is typed, then a storyboard moves to a panel
 * where it is typed again. As the user edits, handlers toggle hint text, allow continuing only at
 * 8 or more characters, request a strength estimate and clear the view model's validation summary.
 * The confirm step enables its button only while both boxes match, then calls the view model's
 * change. Handlers for the end of each transition move focus, and going back clears the confirm
 * box.
 */
using System;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client.ChangePassword
{
    /// <summary>
    /// Interaction logic for ChangePasswordPage.xaml
    /// </summary>
    public partial class ChangePasswordPage : Page
    {
        /// <summary>
        /// This is null until DataContext holds a ChangePasswordViewModel, so handlers that may run
        /// before binding use ?. on it.
        /// </summary>
        public ChangePasswordViewModel ViewModel => DataContext as ChangePasswordViewModel;

        public ChangePasswordPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            passwordBox.Focus();
        }

        private void emailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The button state is recomputed from passwordBox, not from the sender, so the length
            // rule holds whichever box raised the event.
            changePasswordButton.IsEnabled = ValidatePassword();
            ViewModel?.ClearValidationSummary();
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The SecureString is disposed when this block ends; only its length is read, to
            // decide whether the hint shows.
            using (var securePassword = passwordBox.SecurePassword)
            {
                // The visibility checks avoid reassigning a value that is already set. Hidden
                // keeps the hint's layout space, unlike Collapsed.
                if (securePassword.Length == 0 && passwordBoxHintText.Visibility != Visibility.Visible)
                {
                    passwordBoxHintText.Visibility = Visibility.Visible;
                }
                else if (securePassword.Length > 0 && passwordBoxHintText.Visibility == Visibility.Visible)
                {
                    passwordBoxHintText.Visibility = Visibility.Hidden;
                }
            }

            changePasswordButton.IsEnabled = ValidatePassword();
            ViewModel?.ClearValidationSummary();

            // The strength estimate runs on every change, and the DisposablePassword wrapper is
            // released right after the view model call.
            using (var password = passwordBox.DisposablePassword())
            {
                ViewModel?.GetPasswordStrength(password);
            }
        }

        private void changePasswordButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmPanel();
        }

        private void changePasswordPanel_KeyUp(object sender, KeyEventArgs e)
        {
            // Return moves forward only when the button would accept a click, so the 8-character
            // rule cannot be bypassed from the keyboard.
            if (e.Key == Key.Return
                && changePasswordButton.IsEnabled
                && passwordBox.IsKeyboardFocused)
            {
                ShowConfirmPanel();
            }
        }

        private void confirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var password = confirmPasswordBox.SecurePassword;
            if (password.Length == 0 && confirmPasswordBoxHintText.Visibility != Visibility.Visible)
            {
                confirmPasswordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (password.Length > 0 && confirmPasswordBoxHintText.Visibility == Visibility.Visible)
            {
                confirmPasswordBoxHintText.Visibility = Visibility.Hidden;
            }
            password.Dispose();

            // Compares both boxes as typed: "abcdefgh" in each shows the checkmark and enables
            // confirm, while "abcdefgh" against "abcdefg" hides the checkmark and disables
            // confirm.
            var isMatchResult = passwordBox.Password == confirmPasswordBox.Password;
            confirmPasswordCheckmark.Visibility = isMatchResult ? Visibility.Visible : Visibility.Hidden;
            confirmButton.IsEnabled = isMatchResult;
            // This runs after the checkmark update, because the caps-lock warning depends on
            // whether the checkmark is visible.
            UpdateCapsLockContainer();

            // When the box becomes empty, as after the back transition clears it, any error
            // already shown stays visible.
            if (!string.IsNullOrEmpty(confirmPasswordBox.Password))
            {
                ViewModel?.ClearValidationSummary();
            }
        }

        private async void confirmPasswordPanel_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return
                && confirmPasswordBox.IsKeyboardFocused)
            {
                await ChangePasswordAsync();
            }
        }

        private void backButton_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private async void confirmButton_Click(object sender, RoutedEventArgs e)
        {
            // The match is checked again at click time before anything is submitted.
            if (passwordBox.Password == confirmPasswordBox.Password)
            {
                await ChangePasswordAsync();
            }
        }

        private bool ValidatePassword()
        {
            // Length counts characters, so seven characters keep the button disabled and eight
            // enable it.
            return passwordBox.Password.Length >= 8;
        }

        private void ShowConfirmPanel()
        {
            // TryFindResource returns null when the storyboard is missing; ?. then skips the
            // transition instead of throwing.
            var forwardAnimation = TryFindResource("PageForwardTransitionAnimation") as Storyboard;
            forwardAnimation?.Begin();
        }

        private void GoBack()
        {
            var backwardAnimation = TryFindResource("PageBackTransitionAnimation") as Storyboard;
            backwardAnimation?.Begin();
        }

        private async Task ChangePasswordAsync()
        {
            using (var password = passwordBox.DisposablePassword())
            using (var confirmPassword = confirmPasswordBox.DisposablePassword())
            {
                // Both wrappers stay alive until the awaited call completes, and are disposed
                // afterwards.
                var result = await ViewModel.ChangePasswordAsync(password, confirmPassword);

                // A user-input error keeps the confirm panel open for correction. Any other
                // failure slides back to the first panel, where the completion handler clears the
                // confirm box and refocuses passwordBox.
                if (!result.IsSuccess && result.Error.Type != ErrorType.UserInput)
                {
                    GoBack();
                }
            }
        }

        private void PageForwardTransition_Completed(object sender, EventArgs e)
        {
            // Focus moves when the forward storyboard completes rather than when it starts.
            confirmPasswordBox.Focus();
        }

        private void PageBackTransition_Completed(object sender, EventArgs e)
        {
            // Clearing first means a return to the confirm step starts with an empty entry.
            confirmPasswordBox.Clear();
            passwordBox.Focus();
        }

        private void confirmPasswordBox_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateCapsLockContainer();
        }

        private void confirmPasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            UpdateCapsLockContainer();
        }

        private void confirmPasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Losing focus hides the warning whatever the caps-lock state is.
            CapsLockContainer.Visibility = Visibility.Collapsed;
        }

        private void UpdateCapsLockContainer()
        {
            // Console.CapsLock reads the current keyboard state. The warning shows only while caps
            // lock is on and the two entries do not yet match.
            CapsLockContainer.Visibility = Console.CapsLock 
                                           && confirmPasswordCheckmark.Visibility != Visibility.Visible 
                                               ? Visibility.Visible
                                               : Visibility.Collapsed;
        }
    }
}
