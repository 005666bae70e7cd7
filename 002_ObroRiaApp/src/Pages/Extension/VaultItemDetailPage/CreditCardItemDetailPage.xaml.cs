/*
 * Code-behind for a credit card vault item view that copies card fields to the clipboard by
 * sending an UpdateClipboardMessage through the default messenger, and toggles plaintext display
 * of the verification code and PIN. Each copy and each reveal goes through UpdateDateFilled, which
 * notifies the view model once per page instance. Unloading empties the visible card labels.
 */
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    public partial class CreditCardItemDetailPage : Page
    {
        /// <summary>
        /// Set on the first copy or reveal so later actions skip the view model call; it is never
        /// reset, so only a new page instance can trigger another update.
        /// </summary>
        private bool DateFilledHasBeenUpdated;

        /// <summary>
        /// Convenience accessor for casting the datacontext to a viewmodel
        /// </summary>
        private CreditCardItemDetailViewModel ViewModel => DataContext as CreditCardItemDetailViewModel;

        public CreditCardItemDetailPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Blanks the cardholder, number and expiry text and puts the verification label back into
        /// hidden mode when the page leaves the visual tree.
        /// </summary>
        private void CreditCardItemDetailPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            CardholderLabel.LabelText = "";
            CardNumberLabel.LabelText = "";
            ExpiryLabel.LabelText = "";
            HoverVerificationLabel.HidePassword();
        }

        /// <summary>
        /// Toggles on the current RevealPassword state: a shown code is hidden and the button gets
        /// the reveal text and icon, while a hidden code is shown as plaintext from the view model
        /// and the button gets the hide text and icon.
        /// </summary>
        private void VerificationReveal(object sender, RoutedEventArgs e)
        {
            if (HoverVerificationLabel.RevealPassword)
            {
                HoverVerificationLabel.HidePassword();
                HoverVerificationLabel.Button1Content = ObroRia.ViewModels.Resources.Strings.Reveal;
                HoverVerificationLabel.Button1Icon =
                    Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                // Counted as use of the item only when revealing, not when hiding.
                UpdateDateFilled();

                HoverVerificationLabel.ShowPlaintextPassword(ViewModel.VerificationCode);
                HoverVerificationLabel.Button1Content = ObroRia.ViewModels.Resources.Strings.Hide;
                HoverVerificationLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// Same toggle as VerificationReveal, applied to the PIN label and ViewModel.Pin.
        /// </summary>
        private void HoverPinLabel_RevealClick(object sender, RoutedEventArgs e)
        {
            if (HoverPinLabel.RevealPassword)
            {
                HoverPinLabel.HidePassword();
                HoverPinLabel.Button1Content = ObroRia.ViewModels.Resources.Strings.Reveal;
                HoverPinLabel.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                UpdateDateFilled();

                HoverPinLabel.ShowPlaintextPassword(ViewModel.Pin);
                HoverPinLabel.Button1Content = ObroRia.ViewModels.Resources.Strings.Hide;
                HoverPinLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        private void CopyCardholder(object sender, RoutedEventArgs e)
        {
            // The second argument is true only for card number, verification code and PIN, and
            // false for the other copied fields.
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardHolder, false));
            UpdateDateFilled();
        }

        private void CopyType(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardType.Value, false));
            UpdateDateFilled();
        }

        private void CopyCardNumber(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardNumber, true));
            UpdateDateFilled();
        }

        private void CopyExpiry(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ExpiryDate, false));
            UpdateDateFilled();
        }

        private void CopyVerification(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.VerificationCode, true));
            UpdateDateFilled();
        }

        private void HoverPinLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Pin, true));
            UpdateDateFilled();
        }

        private void HoverZipCodeLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ZipCode, false));
            UpdateDateFilled();
        }

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
            UpdateDateFilled();
        }

        /// <summary>
        /// Because of the flag, copying the number, then the expiry, then revealing the PIN makes
        /// one view model call, on the first of these actions.
        /// </summary>
        private void UpdateDateFilled()
        {
            if (!DateFilledHasBeenUpdated)
            {
                DateFilledHasBeenUpdated = true;
                ViewModel.UpdateDateFilled();
            }
        }
    }
}
