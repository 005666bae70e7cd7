/*
 * Runs a two-step account creation page: the first panel collects an email, a master password and
 * terms acceptance, and the second asks for the password again. Text, password and checkbox
 * handlers recompute which buttons are enabled, toggle hint text and show a caps-lock warning.
 * Moving forward asks the view model to check the email, then begins a forward transition
 * storyboard and calls StartConfirmMasterPassword. Moving back begins a back transition and calls
 * BackConfirmMasterPassword. When the view model raises ShouldClose as true, the hosting window is
 * closed.
 */
using System;
using System.Windows;
using System.Windows.Input;
using ObroRia.App.Extensions;
using ObroRia.Common;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client
{
    public partial class CreateAccountPage
    {
        /// <summary>
        /// The `as` cast yields null when DataContext holds another type, which is why some
        /// handlers guard with `?.`.
        /// </summary>
        protected CreateAccountViewModel ViewModel => DataContext as CreateAccountViewModel;

        public CreateAccountPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            emailTextBox.Focus();
            // Paired with the removal on Unloaded, so the view model stops holding a delegate to
            // this page once it leaves the tree.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            ViewModel.StartCreateAccount();
        }

        private void CreateAccountPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        }

        private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Acts only when ShouldClose changes to true. GetWindow returns null when the page is
            // not hosted in a window, hence the `?.`.
            if (e.PropertyName.Equals(nameof(ViewModel.ShouldClose))
                && ViewModel.ShouldClose)
            {
                Window.GetWindow(this)?.Close();
            }
        }

        private void EmailTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            continueButton.IsEnabled = ValidateFields();
            ViewModel?.ClearValidationSummary();
        }

        private void PasswordBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // The tips box and its storyboard start only on the first focus; later focus finds the
            // box already visible and does nothing.
            if (passwordTipsBox.Visibility != Visibility.Visible)
            {
                passwordTipsBox.Visibility = Visibility.Visible;
                (Resources["MasterPasswordAnimation"] as System.Windows.Media.Animation.Storyboard).Begin();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the box is empty, and the current visibility is checked so
            // it is set only when it actually changes.
            if (passwordBox.Password.Length == 0 && passwordBoxHintText.Visibility != Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (passwordBox.Password.Length > 0 && passwordBoxHintText.Visibility == Visibility.Visible)
            {
                passwordBoxHintText.Visibility = Visibility.Collapsed;
            }

            continueButton.IsEnabled = ValidateFields();
            ViewModel?.ClearValidationSummary();

            // The password is obtained in disposable form and scoped to the strength call, so it
            // is disposed as soon as the view model returns.
            using (var password = passwordBox.DisposablePassword())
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
            // Enter advances only when Continue is enabled and focus is in the email or password
            // box, so Enter pressed on other controls does nothing.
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
            if (confirmPasswordBox.Password.Length == 0
                && confirmPasswordBoxHintText.Visibility != Visibility.Visible)
            {
                confirmPasswordBoxHintText.Visibility = Visibility.Visible;
            }
            else if (confirmPasswordBox.Password.Length > 0
                     && confirmPasswordBoxHintText.Visibility == Visibility.Visible)
            {
                // Hidden keeps the hint's layout space, unlike the first password hint, which uses
                // Collapsed.
                confirmPasswordBoxHintText.Visibility = Visibility.Hidden;
            }

            // For example, "abcdefgh" against "abcdefg" hides the checkmark and disables Confirm,
            // while an exact match shows the checkmark and enables Confirm.
            confirmPasswordCheckmark.Visibility = passwordBox.Password == confirmPasswordBox.Password
                ? Visibility.Visible
                : Visibility.Hidden;
            confirmButton.IsEnabled = passwordBox.Password == confirmPasswordBox.Password;

            // This must run after the checkmark update, because UpdateCapsLockContainer reads the
            // checkmark's visibility.
            UpdateCapsLockContainer();

            // An emptied confirm box leaves the current validation summary on screen.
            if (!String.IsNullOrEmpty(confirmPasswordBox.Password))
            {
                ViewModel?.ClearValidationSummary();
            }
        }

        private async void ConfirmPasswordPanel_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && confirmPasswordBox.IsKeyboardFocused)
            {
                await CreateAccountAsync();
            }
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            GoBack();
        }

        private async void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            await CreateAccountAsync();
        }

        private bool ValidateFields()
        {
            // For example, a 7-character password gives false. `== true` also rejects a null
            // IsChecked.
            if (!String.IsNullOrWhiteSpace(emailTextBox.Text)
                && passwordBox.Password.Length >= 8 // minimum password length
                && TermsCheckbox.IsChecked == true)
            {
                return true;
            }

            return false;
        }

        private void ShowConfirmPanel()
        {
            // The view model decides whether the email is valid; a rejected email keeps the user
            // on the first panel.
            if (!ViewModel.ValidateEmail(emailTextBox.Text))
            {
                return;
            }

            (TryFindResource("PageForwardTransitionAnimation") as System.Windows.Media.Animation.Storyboard)?.Begin();
            ViewModel.StartConfirmMasterPassword();
        }

        private void GoBack()
        {
            (TryFindResource("PageBackTransitionAnimation") as System.Windows.Media.Animation.Storyboard)?.Begin();
            ViewModel.BackConfirmMasterPassword();
        }

        private async System.Threading.Tasks.Task CreateAccountAsync()
        {
            using (var password = passwordBox.DisposablePassword())
            using (var confirmPassword = confirmPasswordBox.DisposablePassword())
            {
                var result = await ViewModel.CreateAccountAsync(password, confirmPassword);
                // A failure whose error type is Unspecified keeps the confirm panel open. Any
                // other error type returns to the first panel, and the back transition's
                // completion clears the confirm box.
                if (!result.IsSuccess && result.Error.Type != ErrorType.Unspecified)
                {
                    GoBack();
                }
            }
        }

        private void PageForwardTransition_Completed(object sender, EventArgs e)
        {
            confirmPasswordBox.Focus();
        }

        private void PageBackTransition_Completed(object sender, EventArgs e)
        {
            // After going back, the user has to retype the confirmation.
            confirmPasswordBox.Clear();
            passwordBox.Focus();
        }

        private void OpenURL(string url)
        {
            try
            {
                // Opening the URL depends on the shell having an association for it.
                // Win32Exception is thrown when there is none.
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // ignore if there's no application registered to open URLs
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

        /// <summary>
        /// Checking and unchecking both rerun the same rule, so Continue tracks the box either way.
        /// </summary>
        private void TermsCheckbox_Checked(object sender, RoutedEventArgs e)
        {
            continueButton.IsEnabled = ValidateFields();
        }

        private void TermsCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            continueButton.IsEnabled = ValidateFields();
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
            // The warning hides on focus loss regardless of the caps-lock state.
            CapsLockContainer.Visibility = Visibility.Collapsed;
        }

        private void UpdateCapsLockContainer()
        {
            var confirmPasswordCheckIsVisible = confirmPasswordCheckmark.Visibility == Visibility.Visible;
            // The warning is suppressed once the passwords match. For example, with caps lock on
            // and the checkmark visible, the container collapses.
            var isCapsLockEnabled = Console.CapsLock && !confirmPasswordCheckIsVisible;

            CapsLockContainer.Visibility = isCapsLockEnabled
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
