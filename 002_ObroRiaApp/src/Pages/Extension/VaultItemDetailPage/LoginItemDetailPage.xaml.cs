/*
 * Code-behind for a login vault item view that copies the website, username, one-time code, notes
 * and password to the clipboard through the default messenger, toggles plaintext display of the
 * password and can launch the website with fill. The first of these actions calls the view model's
 * UpdateDateFilled, once per page instance. A 50 ms dispatcher timer, started in the constructor,
 * tracks the 30-second one-time code period, drives the expiry ring and, when a period rolls over,
 * refreshes the code and plays a smoke-puff animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Common;
using ObroRia.Services;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    public partial class LoginItemDetailPage : Page
    {
        private bool DateFilledHasBeenUpdated;

        /// <summary>
        /// Convenience accessor for casting the datacontext to a viewmodel
        /// </summary>
        private LoginItemDetailViewModel ViewModel => DataContext as LoginItemDetailViewModel;

        public LoginItemDetailPage()
        {
            InitializeComponent();

            StartOTPTimer();
        }

        /// <summary>
        /// The password comes from the view model as a disposable object; its characters are copied
        /// into a string for the message, then the char array is zeroed and the object disposed.
        /// </summary>
        private void HoverPasswordBox_CopyClick(object sender, RoutedEventArgs e)
        {
            var password = ViewModel.GetPassword();
            var pwChars = password.GetChars();

            Messenger.Default.Send(new UpdateClipboardMessage(new string(pwChars), true));

            Array.Clear(pwChars, 0, pwChars.Length);
            password.Dispose();

            UpdateDateFilled();
        }

        private void HoverPasswordBox_RevealClick(object sender, RoutedEventArgs e)
        {
            if (hoverPasswordBox.RevealPassword)
            {
                hoverPasswordBox.HidePassword();
                hoverPasswordBox.Button1Content = ObroRia.ViewModels.Resources.Strings.Reveal;
                hoverPasswordBox.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                var password = ViewModel.GetPassword();

                // The password object is disposed right after the box has been given it.
                hoverPasswordBox.ShowPlaintextPassword(password);
                password.Dispose();

                hoverPasswordBox.Button1Content = ObroRia.ViewModels.Resources.Strings.Hide;
                hoverPasswordBox.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;

                UpdateDateFilled();
            }
        }
        private void WebsiteLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Website, false));
        }

        private void UsernameLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Username, false));
        }

        private void CopyOTPClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.OTPCurrentCode, false));
        }

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
        }

        private void WebsiteLabel_LaunchFillClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            // Runs the view model's launch-and-fill command with no parameter.
            ViewModel?.LaunchAndFillCommand.Execute(null);
        }

        private void UpdateDateFilled()
        {
            if (!DateFilledHasBeenUpdated)
            {
                DateFilledHasBeenUpdated = true;
                ViewModel.UpdateDateFilled();
            }
        }

        /// <summary>
        /// Called from the timer tick when a new period begins: asks the view model for the new
        /// code, then makes the animation view visible and restarts it from the start; an
        /// AnimationEnded handler hides the view again when it finishes.
        /// </summary>
        private void OTPExpired()
        {
            ViewModel.UpdateCurrentOTPCOde();

            OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Visible;
            OTPExpirySmokePuffAnimationPlayerView.Stop();
            OTPExpirySmokePuffAnimationPlayerView.Start(null);

            OTPExpirySmokePuffAnimationPlayerView.AnimationEnded += (obj, args) =>
            {
                OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Hidden;
            };
        }

        public void StartOTPTimer()
        {
            // Starting at the period maximum of 30 keeps the first tick from reading as a
            // rollover, since the computed remaining time never exceeds 30.
            ViewModel.OTPRemainingTime = 30;

            DispatcherTimer dt = new DispatcherTimer();
            dt.Tick += (s, ea) =>
            {
                // Seconds left in the current 30-second window: at 61.2 seconds since the epoch,
                // 61.2 % 30 = 1.2, so the result is 28.8.
                double remainingOTPTime = 30 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.00 % 30;

                // Within one window the remaining time only falls between ticks; a rise, say from
                // 0.03 to 29.98, means a new window has started and the code has expired.
                if (ViewModel.OTPRemainingTime - remainingOTPTime < 0)
                {                    
                    OTPExpired();
                }

                ViewModel.OTPRemainingTime = remainingOTPTime;
                OTPExpiryRingView.Value = remainingOTPTime;
            };

            dt.Interval = new TimeSpan(0, 0, 0, 0, 50);
            dt.Start();

            // The timer pauses while the page is unloaded and resumes when it is loaded again.
            Unloaded += (s, ea) => dt.Stop();
            Loaded += (s, ea) => dt.Start();
        }
    }
}
