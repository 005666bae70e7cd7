/*
 * Runs a two-step account creation form: email, password and terms on the first panel, then
 * password confirmation on the second. Each input change recomputes whether Continue is enabled
 * and clears the view model's validation summary. Continue, or Return in the first panel, plays a
 * forward storyboard and tells the view model, and Back reverses both. Passwords reach the view
 * model as DisposableString values inside using blocks, so each is disposed right after its call.
 * A failed creation returns to the first panel unless the error type is ClosePageOrApp.
 */
namespace ObroRia.App.Pages.Client
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using ObroRia.App.Extensions;
    using ObroRia.Common;
    using ObroRia.ViewModels.Client;

    /// <summary>
    /// Interaction logic for CreateAccountPage.xaml
    /// </summary>
    public partial class CreateAccountPage : Page
    {
        /// <summary>
        /// Null when the DataContext differs; the text, password and confirm-password handlers
        /// guard with ?. while Page_Loaded and the navigation methods do not.
        /// </summary>
        protected CreateAccountViewModel ViewModel => DataContext as CreateAccountViewModel;

        public CreateAccountPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Puts the cursor in the email box before the view model starts the create-account
            // step.
            emailTextBox.Focus();
            ViewModel.StartCreateAccount();
        }

        private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Continue stays enabled only while ValidateEmailAndPassword holds.
            continueButton.IsEnabled = ValidateEmailAndPassword();
            ViewModel?.ClearValidationSummary();
        }

        private void PasswordBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The tips box and its animation appear the first time the password box takes focus,
            // and later focus changes neither hide it nor replay the animation.
            if (passwordTipsBox.Visibility != Visibility.Visible)
            {
                passwordTipsBox.Visibility = Visibility.Visible;
                (Resources["MasterPasswordAnimation"] as Storyboard).Begin();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the box is empty, and the visibility checks avoid setting
            // the same value twice.
            if (passwordBox.Password.Length == 0 && passwordBoxHintText.Visibility != Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (passwordBox.Password.Length > 0 && passwordBoxHintText.Visibility == Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Hidden;
            }

            continueButton.IsEnabled = ValidateEmailAndPassword();
            ViewModel?.ClearValidationSummary();
            // The strength check receives a disposable copy of the password, released when the
            // block ends.
            using (DisposableString password = passwordBox.DisposablePassword())
            {
                ViewModel?.GetPasswordStrength(password);
            }
        }

        private void CreateAccount_ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            ShowConfirmPanel();
        }

        private void CreateAccountPanel_KeyUp(object sender, KeyEventArgs e)
        {
            // Return advances only when Continue is enabled and focus is in the email or password
            // box.
            if (e.Key == Key.Return && continueButton.IsEnabled)
            {
                if (emailTextBox.IsKeyboardFocused || passwordBox.IsKeyboardFocused)
                {
                    ShowConfirmPanel();
                }
            }
        }

        private void ConfirmPasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (confirmPasswordBox.Password.Length == 0 && confirmPasswordBoxHintText.Visibility != Visibility.Visible)
            {
                confirmPasswordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (confirmPasswordBox.Password.Length > 0 && confirmPasswordBoxHintText.Visibility == Visibility.Visible)
            {
                confirmPasswordBoxHintText.Visibility = Visibility.Hidden;
            }

            // Compares both boxes' plain text on every change, so two empty boxes also show the
            // checkmark.
            confirmPasswordCheckmark.Visibility = passwordBox.Password == confirmPasswordBox.Password
                ? Visibility.Visible
                : Visibility.Hidden;

            // To reset the warning message to appear again when typing in confirm password box.
            if (!string.IsNullOrEmpty(confirmPasswordBox.Password))
            {
                ViewModel?.ClearValidationSummary();
            }
        }

        private async void ConfirmPasswordPanel_KeyUp(object sender, KeyEventArgs e)
        {
            // Return in the confirm panel submits only while the confirm box has keyboard focus.
            if (e.Key == Key.Return && confirmPasswordBox.IsKeyboardFocused)
            {
                await CreateAccountAsync();
            }
        }

        /// <summary>
        /// Click event that goes back to the account details panel.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event arguments.</param>
        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private async void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // Confirm does nothing when the passwords differ, while the Return key path at
            // CreateAccountAsync has no such comparison.
            if (passwordBox.Password == confirmPasswordBox.Password)
            {
                await CreateAccountAsync();
            }
        }

        private bool ValidateEmailAndPassword()
        {
            // A non-blank email, a 10-character password and a checked terms box enable Continue,
            // but a 7-character password does not; IsChecked is nullable, so == true rejects both
            // false and null.
            return !string.IsNullOrWhiteSpace(emailTextBox.Text) && passwordBox.Password.Length >= 8 && TermsCheckbox.IsChecked == true;
        }

        private void ShowConfirmPanel()
        {
            (TryFindResource("PageForwardTransitionAnimation") as Storyboard)?.Begin();
            // If the storyboard resource is missing, only this view model step runs.
            ViewModel.StartConfirmMasterPassword();
        }

        private void GoBack()
        {
            (TryFindResource("PageBackTransitionAnimation") as Storyboard)?.Begin();
            ViewModel.BackConfirmMasterPassword();
        }

        private async Task CreateAccountAsync()
        {
            using (DisposableString password = passwordBox.DisposablePassword())
            using (DisposableString confirmPassword = confirmPasswordBox.DisposablePassword())
            {
                // Both passwords stay alive until this awaited call completes and are disposed
                // when the block ends.
                Result result = await ViewModel.CreateAccountAsync(password, confirmPassword);
                // Any failure other than ClosePageOrApp sends the user back to the first panel,
                // where the back transition's completion clears the confirm box.
                if (!result.IsSuccess && result.Error.Type != ErrorType.ClosePageOrApp)
                {
                    GoBack();
                }
            }
        }

        private void PageForwardTransition_Completed(object sender, EventArgs e)
        {
            // Focus moves when the slide finishes, not when it starts.
            confirmPasswordBox.Focus();
        }

        private void PageBackTransition_Completed(object sender, EventArgs e)
        {
            // The confirmation is cleared on every return, so it must be typed again.
            confirmPasswordBox.Clear();
            passwordBox.Focus();
        }

        private void OpenURL(string url)
        {
            try
            {
                // Any Win32Exception from launching the link is caught, and the click then has no
                // effect.
                Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // CAUTION: Semi-handled
            }
        }

        private void TermsButton_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(ViewModel.TermsOfServiceLink);
        }

        private void PrivacyPolicyButton_Click(object sender, RoutedEventArgs e)
        {
            OpenURL(ViewModel.PrivacyPolicyLink);
        }

        private void TermsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            // The terms box is one of the three conditions for Continue, so both its states
            // re-evaluate it.
            continueButton.IsEnabled = ValidateEmailAndPassword();
        }

        private void TermsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            continueButton.IsEnabled = ValidateEmailAndPassword();
        }
    }
}
