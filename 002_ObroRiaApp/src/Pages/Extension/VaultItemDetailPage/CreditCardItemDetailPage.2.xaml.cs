/*
 * Code-behind for the credit card detail page: it toggles the verification code and PIN between
 * hidden and plaintext, and copies fields by sending an UpdateClipboardMessage through the default
 * messenger instead of touching the clipboard itself. Values are read from the view model at click
 * time.
 */
using System.Windows;
using System.Windows.Controls;

using GalaSoft.MvvmLight.Messaging;

using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
	public partial class CreditCardItemDetailPage : Page
	{
		private CreditCardItemDetailViewModel ViewModel => DataContext as CreditCardItemDetailViewModel;

		public CreditCardItemDetailPage()
		{
			InitializeComponent();
		}

		private void CreditCardItemDetailPage_OnUnloaded(object sender, RoutedEventArgs e)
		{
			// On unload the label texts are blanked and the verification code is hidden again, so
			// card data is not left in these controls.
			CardholderLabel.LabelText = "";
			CardNumberLabel.LabelText = "";
			ExpiryLabel.LabelText = "";
			HoverVerificationLabel.HidePassword();
		}

		private void VerificationReveal(object sender, RoutedEventArgs e)
		{
			// RevealPassword holds the toggle state: when set, the code is hidden and the button
			// switches back to the Reveal text and icon; otherwise the plaintext is shown and the
			// button offers Hide.
			if (HoverVerificationLabel.RevealPassword)
			{
				HoverVerificationLabel.HidePassword();
				HoverVerificationLabel.Button1Content = Strings.Reveal;
				HoverVerificationLabel.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
			}
			else
			{
				HoverVerificationLabel.ShowPlaintextPassword(ViewModel.VerificationCode);
				HoverVerificationLabel.Button1Content = Strings.Hide;
				HoverVerificationLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
			}
		}

		private void HoverPinLabel_RevealClick(object sender, RoutedEventArgs e)
		{
			if (HoverPinLabel.RevealPassword)
			{
				HoverPinLabel.HidePassword();
				HoverPinLabel.Button1Content = Strings.Reveal;
				HoverPinLabel.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
			}
			else
			{
				// Same toggle as the verification code, driven by the PIN label's own
				// RevealPassword state.
				HoverPinLabel.ShowPlaintextPassword(ViewModel.Pin);
				HoverPinLabel.Button1Content = Strings.Hide;
				HoverPinLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
			}
		}

		private void CopyCardholder(object sender, RoutedEventArgs e)
		{
			// The second argument is true for the card number, verification code and PIN, and
			// false for the cardholder, type, expiry, zip code and notes.
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardHolder, false));
		}

		private void CopyType(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardType.Value, false));
		}

		private void CopyCardNumber(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardNumber, true));
		}

		private void CopyExpiry(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ExpiryDate, false));
		}

		private void CopyVerification(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.VerificationCode, true));
		}

		private void HoverPinLabel_CopyClick(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Pin, true));
		}

		private void HoverZipCodeLabel_CopyClick(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ZipCode, false));
		}

		private void CopyNotesClick(object sender, RoutedEventArgs e)
		{
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
		}
	}
}
