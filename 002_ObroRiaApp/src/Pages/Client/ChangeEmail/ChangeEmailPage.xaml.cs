/*
 * Drives a three-step email change: the user enters the master password, then a new address, then
 * confirms. Each step is a panel, and moving between panels runs a named storyboard whose
 * Completed handler focuses the next step's input. The master password is read from passwordBox
 * both at the verify step and at the final confirm, each time inside a using block so it is
 * disposed after the view-model call. Local checks on password length and address format gate the
 * forward moves, while the view model decides through HasError whether verification passed.
 */
using System;
using System.Net.Mail;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ObroRia.App.Extensions;
using ObroRia.App.Windows;
using ObroRia.Common;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client.ChangeEmail
{
    public partial class ChangeEmailPage : Page
    {

        /// <summary>
        /// Null when DataContext is not a ChangeEmailViewModel; the handlers below use it without
        /// checking.
        /// </summary>
        private ChangeEmailViewModel ViewModel => DataContext as ChangeEmailViewModel;

        public ChangeEmailPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender,
                                 RoutedEventArgs e)
        {
            var window = App.Current.ClientWindow;

            // Setting Normal first restores a maximized or minimized window. With MinWidth and
            // MaxWidth both 800 the width is pinned, and NoResize stops the user from changing it.
            window.WindowState = WindowState.Normal;
            window.MinWidth = 800;
            window.MaxWidth = 800;
            window.MaxHeight = 620;
            window.ResizeMode = ResizeMode.NoResize;

            passwordBox.Focus();
        }

        private void EnterMasterPasswordPanel_KeyUp(object sender,
                                                    KeyEventArgs e)
        {
            // Enter only advances when the password field holds focus and continueButton is
            // enabled. PasswordBox_PasswordChanged enables that button only at 8 or more
            // characters, so the key path obeys the same gate as the button.
            if (e.Key == Key.Return &&
                passwordBox.IsKeyboardFocused == true &&
                continueButton.IsEnabled == true)
            {
                using(var secureMasterPassword = passwordBox.DisposablePassword())
                {
                    ViewModel.VerifyMasterPasswordCommand.Execute(secureMasterPassword);
                }

               // HasError is read straight after Execute, so this relies on the command finishing
               // its check before returning; on error the page stays on the password step.
               if(ViewModel.HasError == false)
               {
                    ShowStoryboard("ForwardToEnterNewEmailTransitionAnimation");
               }
            }
        }

        private void ContinueToEnterNewEmailButton_Click(object sender,
                                                         RoutedEventArgs e)
        {
            using (var secureMasterPassword = passwordBox.DisposablePassword())
            {
                ViewModel.VerifyMasterPasswordCommand.Execute(secureMasterPassword);
            } 

            if (ViewModel.HasError == false)
            {
                ShowStoryboard("ForwardToEnterNewEmailTransitionAnimation");
            }
        }

        private void EnterNewEmailPanel_KeyUp(object sender,
                                              KeyEventArgs e)
        {
            // IsValidEmail also shows or hides invalidEmailMessage, so pressing Enter on a bad
            // address reveals the error text.
            if (e.Key == Key.Return &&
                emailTextBox.IsKeyboardFocused == true &&
                IsValidEmail(emailTextBox.Text) == true)
            {
                ShowStoryboard("ForwardToConfirmEmailTransitionAnimation");
            }
        }

        private void ContinueToConfirmEmailButton_Click(object sender,
                                                        RoutedEventArgs e)
        {
            if(IsValidEmail(emailTextBox.Text) == true)
            {
                ShowStoryboard("ForwardToConfirmEmailTransitionAnimation");
            }
        }

        private void BackToEnterNewEmailButton_Click(object sender,
                                                    RoutedEventArgs e)
        {
            ShowStoryboard("BackToEnterNewEmailTransitionAnimation");
            // Clears any message left from the confirm step so it does not show against the
            // re-entered address.
            ViewModel.ValidationSummary = "";
        }

        /// <summary>
        /// TryFindResource returns null when no resource has this key, so a missing storyboard is
        /// skipped rather than throwing.
        /// </summary>
        private void ShowStoryboard(string resourceName)
        {
            if (TryFindResource(resourceName) is Storyboard storyboard)
            {
                storyboard.Begin();
            }
        }

        private async void ConfirmEmailPanel_KeyUp(object sender,
                                                   KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The await sits inside the using, so the password object stays undisposed until
                // ChangeEmailAsync has finished with it.
                using (var password = passwordBox.DisposablePassword())
                {
                    await ViewModel.ChangeEmailAsync(password);
                }
            }
        }

        private async void ConfirmButton_Click(object sender,
                                               RoutedEventArgs e)
        {
            using (var password = passwordBox.DisposablePassword())
            {
                await ViewModel.ChangeEmailAsync(password);
            }
        }

        private void ForwardToEnterNewEmailTransition_Completed(object sender,
                                                                EventArgs e)
        {
            emailTextBox.Focus();
        }

        private void ForwardToConfirmEmailTransition_Completed(object sender,
                                                                EventArgs e)
        {
            confirmButton.Focus();
        }

        private void BackToEnterNewEmailTransitionAnimation_Completed(object sender,
                                                                      EventArgs e)
        {
            emailTextBox.Focus();
        }

        private void EmailTextBox_EmailChanged(object sender,
                                               RoutedEventArgs e)
        {
            // Visibility is only written when it would change: empty text shows the hint, and any
            // text hides it.
            if (emailTextBox.Text.Length == 0 &&
                emailTextBoxHintText.Visibility != Visibility.Visible)
            {
                emailTextBoxHintText.Visibility = Visibility.Visible;
            }
            else if (emailTextBox.Text.Length > 0 &&
                       emailTextBoxHintText.Visibility == Visibility.Visible)
            {
                emailTextBoxHintText.Visibility = Visibility.Hidden;
            }
        }

        private void PasswordBox_PasswordChanged(object sender,
                                                 RoutedEventArgs e)
        {
            // Disposed when the handler ends; only its Length is read here.
            using (SecureString password = passwordBox.SecurePassword)
            {
                if (password.Length == 0 && 
                    passwordBoxHintText.Visibility != Visibility.Visible)
                {
                    passwordBoxHintText.Visibility = Visibility.Visible;
                }
                else if (password.Length > 0 &&
                         passwordBoxHintText.Visibility == Visibility.Visible)
                {
                    passwordBoxHintText.Visibility = Visibility.Hidden;
                }

                // Example: 7 characters leaves Continue disabled, and 8 enables it.
                continueButton.IsEnabled = password.Length >= 8;
            }
        }

        private bool IsValidEmail(string emailText)
        {
            try
            {
                var _ = new MailAddress(emailText);

                invalidEmailMessage.Visibility = Visibility.Hidden;
                return true;
            }
            catch (FormatException)
            {
                invalidEmailMessage.Visibility = Visibility.Visible;
                return false;
            }
            catch (ArgumentException ex) when (!(ex is ArgumentNullException))
            {
                invalidEmailMessage.Visibility = Visibility.Visible;
                return false;
            }
            // don't catch exceptions like NullReference or ArgumentNull, we don't want those
        }

    }
}
