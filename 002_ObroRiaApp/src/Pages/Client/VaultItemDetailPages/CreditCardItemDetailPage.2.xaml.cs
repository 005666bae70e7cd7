/*
 * Code-behind for the credit card detail page. It shows a stored card read-only, lets the user
 * copy or reveal its fields, and in edit mode collects the typed values into a
 * DecryptedCreditCardContent that is handed to the view model to save. The view model comes from
 * DataContext, and the page subscribes to its PropertyChanged on load and unsubscribes on unload.
 * Changes to Format, CardNumber or EditMode either reformat the card number label or refill the
 * edit boxes. Copying sends an UpdateClipboardMessage through the default messenger, and input
 * filters keep the card number and expiry boxes numeric.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.Models.VaultItems.CreditCardItem;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using VaultItemDetailViewModelBase = ObroRia.ViewModels.Client.VaultItemDetail.VaultItemDetailViewModelBase;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class CreditCardItemDetailPage : VaultItemDetailPageBase
    {
        /// <summary>
        /// Yields null when DataContext is not a CreditCardItemDetailViewModel, and every handler
        /// below dereferences it, so the page relies on DataContext being set before Loaded fires.
        /// </summary>
        private CreditCardItemDetailViewModel ViewModel =>
            DataContext as CreditCardItemDetailViewModel;

        public CreditCardItemDetailPage()
        {
            InitializeComponent();
        }

        public override void AddNewVaultItem()
        {
            ViewModel.AddNewVaultItem();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // These are plain string comparisons against the view model's property names, so
            // renaming a property there silently stops these updates.
            if (e.PropertyName.Equals("Format") || e.PropertyName.Equals("CardNumber"))
            {
                UpdateCardNumber();
            }
            else if (e.PropertyName.Equals("EditMode"))
            {
                // Only entering edit mode refills the boxes; leaving it needs nothing here because
                // Save and Cancel clear the fields themselves.
                if (ViewModel.EditMode)
                {
                    PopulateInputFields();
                    // Focus goes to the name box and the caret is placed after its existing text,
                    // so typing continues rather than replacing it.
                    NameTextBox.Focus();
                    NameTextBox.SelectionStart = NameTextBox.Text.Length;
                }
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The handler is attached on every Loaded and detached on every Unloaded, so a page
            // shown again never holds two subscriptions; UpdateCardNumber runs at once because the
            // label must show a number that was already set before any change event.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            UpdateCardNumber();
        }

        private void CreditCardItemDetailPage_OnUnloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            // Unloading clears the typed card fields and hides a revealed verification code and
            // PIN, so they do not show when the page comes back.
            ClearInputFields();
            HoverVerificationLabel.HidePassword();
            HoverPinLabel.HidePassword();
        }

        #region INPUTCLEAR

        /// <summary>
        /// Resets the edit-mode controls that hold card data so the next edit session starts from
        /// PopulateInputFields rather than stale input.
        /// </summary>
        private void ClearInputFields()
        {
            CardholderTextBox.Clear();
            CardNumberTextBox.Clear();
            ExpiryYearBox.Text = "";
            ExpiryMonthBox.Text = "";
            HoverVerificationBox.Clear();
        }
        #endregion INPUTCLEAR

        #region INPUTPOPULATION

        /// <summary>
        /// Copies each view model field into its edit control; the verification code and PIN go
        /// through SetPassword because those boxes hold their text in a PasswordBox.
        /// </summary>
        private void PopulateInputFields()
        {
            CardholderTextBox.Text = ViewModel.Cardholder;
            CardNumberTextBox.Text = ViewModel.CardNumber;
            ExpiryMonthBox.Text = ViewModel.ExpiryMonth;
            ExpiryYearBox.Text = ViewModel.ExpiryYear;
            HoverVerificationBox.SetPassword(ViewModel.VerificationCode, true);
            HoverPinBox.SetPassword(ViewModel.Pin, true);
            ZipCodeTextBox.Text = ViewModel.ZipCode;
            NotesTextBox.Text = ViewModel.Notes;
        }
        #endregion INPUTPOPULATION


        #region COPY BUTTONS

        /// <summary>
        /// An empty or null number returns early and leaves the label with whatever text it had;
        /// otherwise the view model formats the number with its current Format.
        /// </summary>
        private void UpdateCardNumber()
        {
            var number = ViewModel.CardNumber;
            if (string.IsNullOrEmpty(number))
            {
                return;
            }

            CardNumberLabel.LabelText = ViewModel.FormatCardNumber(number, ViewModel.Format);
        }

        private void CopyCardholder(object sender, RoutedEventArgs e)
        {
            // The second message argument is false for cardholder, type, expiry, notes and zip
            // code, and true only for card number, verification code and PIN.
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Cardholder, false));
        }

        private void CopyType(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardTypeString, false));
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

        private void CopyNotes(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));            
        }

        private void HoverPinLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Pin, true));
        }

        private void ZipCodeLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ZipCode, false));
        }

        #endregion


        #region REVEAL BUTTONS

        /// <summary>
        /// Keeps the button text and icon in step with RevealPassword when the control changes
        /// state on its own, such as the HidePassword call on unload, not only through the reveal
        /// button.
        /// </summary>
        private void HoverVerificationLabel_OnVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverVerificationLabel.Button1Content = HoverVerificationLabel.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverVerificationLabel.Button1Icon = Application.Current.Resources[HoverVerificationLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        private void HoverPinLabel_PasswordVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverPinLabel.Button1Content = HoverPinLabel.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverPinLabel.Button1Icon = Application.Current.Resources[HoverPinLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        /// <summary>
        /// Toggles the read-only label; revealing passes the plaintext from the view model, because
        /// the label shows stored data rather than typed input.
        /// </summary>
        private void RevealVerificationLabel(object sender, RoutedEventArgs e)
        {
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

        /// <summary>
        /// Same toggle as the verification label, applied to the PIN label with the view model's
        /// Pin.
        /// </summary>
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
                HoverPinLabel.ShowPlaintextPassword(ViewModel.Pin);
                HoverPinLabel.Button1Content = Strings.Hide;
                HoverPinLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// Unlike the labels, the edit box reveals with no argument, showing the text already typed
        /// into its own PasswordBox.
        /// </summary>
        private void RevealVerificationBox(object sender, RoutedEventArgs e)
        {
            if (HoverVerificationBox.RevealPassword)
            {
                HoverVerificationBox.HidePassword();
                HoverVerificationBox.Button2Content = Strings.Reveal;
                HoverVerificationBox.Button2Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                HoverVerificationBox.ShowPlaintextPassword();
                HoverVerificationBox.Button2Content = Strings.Hide;
                HoverVerificationBox.Button2Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        private void HoverPinBox_RevealClick(object sender, RoutedEventArgs e)
        {
            if (HoverPinBox.RevealPassword)
            {
                HoverPinBox.HidePassword();
                HoverPinBox.Button2Content = Strings.Reveal;
                HoverPinBox.Button2Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                HoverPinBox.ShowPlaintextPassword();
                HoverPinBox.Button2Content = Strings.Hide;
                HoverPinBox.Button2Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// Edit-box counterpart of the label visibility handlers, updating Button2 instead of
        /// Button1.
        /// </summary>
        private void HoverVerificationBox_OnVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverVerificationBox.Button2Content = HoverVerificationBox.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverVerificationBox.Button2Icon = Application.Current.Resources[HoverVerificationBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        private void HoverPinBox_PasswordVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverPinBox.Button2Content = HoverPinBox.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverPinBox.Button2Icon = Application.Current.Resources[HoverPinBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        #endregion


        #region SAVE CANCEL EDIT

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // The fields are cleared before the cancel command runs, so nothing typed in this
            // session stays in the controls.
            ClearInputFields();
            ViewModel.CancelEditCommand.Execute(null);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var cardholderName = CardholderTextBox.Text;
            // UnformattedText is used so any display grouping added by the card number box is not
            // stored with the number.
            var cardNumber = CardNumberTextBox.UnformattedText;
            // A failed parse leaves the out value at 0, so an empty or non-numeric month or year
            // is saved as 0.
            int.TryParse(ExpiryMonthBox.Text, out var expMonth);
            int.TryParse(ExpiryYearBox.Text, out var expYear);
            var verificationCode = HoverVerificationBox.PasswordBox.Password;
            var pin = HoverPinBox.PasswordBox.Password;
            var zipCode = ZipCodeTextBox.Text;
            var notes = NotesTextBox.Text;
            // The verification code and PIN are read straight from the underlying PasswordBox
            // controls.
            var newDecryptedCard = new DecryptedCreditCardContent(cardholderName, cardNumber, verificationCode, expMonth, expYear, pin, zipCode, notes);
            ViewModel.SaveVaultItem(newDecryptedCard);
            // Clearing after the save removes the entered card data from the controls once the
            // view model has it.
            ClearInputFields();
        }
        #endregion SAVE CANCEL EDIT

        #region INPUTFILTERS
        private void CardNumberTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The view model is told about the number only once four unformatted digits exist,
            // e.g. "411" sends nothing while "4111" calls CardNumberUpdate.
            if (CardNumberTextBox.UnformattedText.Length >= 4)
                ViewModel.CardNumberUpdate(CardNumberTextBox.UnformattedText);
        }
        
        /// <summary>
        /// Spaces are removed before the digit check, so "4111 1111" passes; an empty string also
        /// passes because All over no characters is true.
        /// </summary>
        private bool IsNumeric(string s)
        {
            return s.Replace(" ", "").All(char.IsDigit);
        }

        /// <summary>
        /// Marking the event handled drops any typed character that is not a digit or space.
        /// </summary>
        private void CardNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsNumeric(e.Text);
        }

        /// <summary>
        /// A paste is cancelled unless it carries string data made only of digits and spaces; any
        /// other data format is always rejected.
        /// </summary>
        private void CardNumberTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var clipboardValue = (string) e.DataObject.GetData(typeof(string));
                if (!IsNumeric(clipboardValue))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        #endregion INPUTFILTERS

        /// <summary>
        /// The cast reaches EditCommand as declared on the base view model type.
        /// </summary>
        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ((VaultItemDetailViewModelBase) ViewModel).EditCommand.Execute(null);
        }

        private void ExpiryMonth_Changed(object sender, RoutedEventArgs e)
        {
            // The hint text is visible only while the month box is empty.
            expiryMonthBoxHintText.Visibility = ExpiryMonthBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void ExpiryYear_Changed(object sender, RoutedEventArgs e)
        {
            // Same empty-box hint rule for the year.
            expiryYearBoxHintText.Visibility = ExpiryYearBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
        }

        private void ExpiryMonthBox_Focus_Out(object sender, RoutedEventArgs e)
        {
            // An empty, non-numeric, "0" or "00" month parses to 0 and is cleared; a single digit
            // such as "7" becomes "07", and "12" is left as is.
            int.TryParse(ExpiryMonthBox.Text, out int value);
            if (value == 0) {
                ExpiryMonthBox.Text = "";
                return;
            }
            if (ExpiryMonthBox.Text.Length == 1)
            {
                ExpiryMonthBox.Text = "0" + value;
            }
        }

        private void ExpiryYearBox_Focus_Out(object sender, RoutedEventArgs e) {
            // A two-digit year gets the first two digits of the current year prepended, so if the
            // current year starts with 20, typing 27 gives 2027; other lengths are left unchanged.
            if (ExpiryYearBox.Text.Length == 2)
            {
                ExpiryYearBox.Text = DateTime.Today.Year.ToString().Substring(0, 2) + ExpiryYearBox.Text;
            }
        }

        private void ExpiryMonthBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if(IsNumeric(e.Text))
            {
                // The new character is appended to the existing text before the check, e.g. "1"
                // then "3" gives 13 and is rejected, while "1" then "2" gives 12 and is kept.
                int.TryParse(ExpiryMonthBox.Text + e.Text, out var numericEntry);
                e.Handled = numericEntry > 12;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void ExpiryYearBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only non-digits are blocked here; expanding a two-digit year happens when focus
            // leaves the box.
            e.Handled = !IsNumeric(e.Text);
        }
    }
}
