/*
 * Code-behind for a credit card vault item's detail page. It shows the card in read-only labels,
 * copies single fields to the clipboard by sending messages, reveals the security code and PIN on
 * request, and runs an edit form that is filled from the view model and saved back to it. Every
 * handler reaches the view model through the page's data context. Property change notifications
 * from the view model drive the form: number or format changes redraw the number label, and
 * entering edit mode fills the inputs. Copying or revealing a field calls UpdateDateFilled, which
 * guards the view model's date filled update with DateFilledHasBeenUpdated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;
using System.ComponentModel;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class CreditCardItemDetailPage
    {
        /// <summary>
        /// Uses `as`, so this is null when the data context is any other type, and every member
        /// below dereferences it without a check.
        /// </summary>
        private CreditCardItemDetailViewModel ViewModel => DataContext as CreditCardItemDetailViewModel;
        public CreditCardItemDetailPage()
        {
            InitializeComponent();
            // The handler is attached here; the Unloaded handler detaches it and the Loaded
            // handler attaches it again.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }

        /// <summary>
        /// Creates a new credit card item.
        /// </summary>
        public override void AddNewVaultItem()
        {
            ViewModel.AddNewVaultItem();
        }

        /// <summary>
        /// The two checks are independent, so one notification can trigger both. EditMode reacts
        /// only when it becomes true; leaving edit mode does nothing here. When the page isn't
        /// loaded, the work goes onto AfterLoadedActions instead of touching the controls now.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("Format") || e.PropertyName.Equals("CardNumber"))
            {
                if (IsLoaded)
                    UpdateCardNumber();
                else
                    AfterLoadedActions.Enqueue(UpdateCardNumber);
            }
            if (e.PropertyName.Equals("EditMode") && ViewModel.EditMode)
            {
                if (IsLoaded)
                    EnterEditMode();
                else
                    AfterLoadedActions.Enqueue(EnterEditMode);
            }
        }

        /// <summary>
        /// Removing before adding keeps a single subscription. On first load the constructor's
        /// subscription is still attached, and after an unload the removal does nothing. The label
        /// is then redrawn because changes made while unloaded were not observed.
        /// </summary>
        private void CreditCardItemDetailPage_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            UpdateCardNumber();
        }

        private void CreditCardItemDetailPage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching stops an unloaded page from reacting to view model changes until the next
            // Loaded event attaches the handler again.
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;

            // Emptying the edit controls and hiding the revealed security code and PIN keeps card
            // values from staying in the page's controls after it unloads.
            ClearInputFields();
            HoverVerificationLabel.HidePassword();
            HoverPinLabel.HidePassword();
        }

        /// <summary>
        /// The inputs are filled before focusing. Setting SelectionStart to the text length puts
        /// the caret after the existing name rather than at its start.
        /// </summary>
        private void EnterEditMode()
        {
            PopulateInputFields();

            NameTextBox.Focus();
            NameTextBox.SelectionStart = NameTextBox.Text.Length;
        }

        /// <summary>
        /// Empties the cardholder, card number, expiry and security code inputs. The PIN, zip code
        /// and notes inputs are not touched here.
        /// </summary>
        private void ClearInputFields()
        {
            CardholderTextBox.Clear();
            CardNumberTextBox.Clear();
            ExpiryYearBox.Text = "";
            ExpiryMonthBox.Text = "";
            HoverVerificationBox.Clear();
        }

        /// <summary>
        /// Copies each stored value into its edit control so the form starts from the saved item.
        /// Unlike the labels, the two password boxes receive the values in plain text.
        /// </summary>
        private void PopulateInputFields()
        {
            CardholderTextBox.Text = ViewModel.Cardholder;
            CardNumberTextBox.Text = ViewModel.CardNumber;
            ExpiryMonthBox.Text = ViewModel.ExpiryMonth;
            ExpiryYearBox.Text = ViewModel.ExpiryYear;
            HoverVerificationBox.SetPassword(ViewModel.VerificationCode, true); // Switching to plain text
            HoverPinBox.SetPassword(ViewModel.Pin, true); // Switching to plain text
            ZipCodeTextBox.Text = ViewModel.ZipCode;
            NotesEdit.Text = ViewModel.Notes;
        }

        /// <summary>
        /// A null or empty number gives an empty label without calling FormatCardNumber. Otherwise
        /// the view model formats the raw number with the current Format.
        /// </summary>
        private void UpdateCardNumber()
        {
            var rawCard = ViewModel.CardNumber;
            CardNumberLabel.LabelText = string.IsNullOrEmpty(rawCard) ? string.Empty : ViewModel.FormatCardNumber(rawCard, ViewModel.Format);
        }

        /// <summary>
        /// Each copy handler records the date filled first and then sends an
        /// UpdateClipboardMessage. The second argument is true only for the card number, security
        /// code and PIN, and false for the other fields.
        /// </summary>
        private void CopyCardholder(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Cardholder, false));
        }

        private void CopyType(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardTypeString, false));
        }

        private void CopyCardNumber(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.CardNumber,true));
        }

        private void CopyExpiry(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ExpiryDate, false));
        }

        private void CopyVerification(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.VerificationCode,true));
        }

        private void CopyNotes(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
        }

        private void HoverPinLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Pin, true));
        }

        private void ZipCodeLabel_CopyClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.ZipCode, false));
        }

        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            UpdateDateFilled();
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
        }

        /// <summary>
        /// The label's reveal state can change without its button being clicked, for example
        /// through HidePassword on unload. The style is looked up by key in the application
        /// resources, and `as` gives null if that key doesn't hold a Style.
        /// </summary>
        private void HoverVerificationLabel_OnVisibilityChangeEvent(object sender, System.EventArgs e)
        {
            // Because two passwords can be revealed at once, we have to handle button text changes manually.
            HoverVerificationLabel.Button1Content = HoverVerificationLabel.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverVerificationLabel.Button1Icon = Application.Current.Resources[
                HoverVerificationLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }


        /// <summary>
        /// Call this function whenever a field is revealed or copied; the item's date filled is updated once per page.
        /// </summary>
        private void UpdateDateFilled()
        {
            // Nothing is recorded while editing or for a trashed item. The flag is set before the
            // view model call. For example, copying the number and then revealing the PIN calls
            // ViewModel.UpdateDateFilled only for the copy.
            if (!DateFilledHasBeenUpdated && !ViewModel.EditMode && !ViewModel.Trashed)
            {
                DateFilledHasBeenUpdated = true;
                ViewModel.UpdateDateFilled();
            }
        }

        private void HoverPinLabel_PasswordVisibilityChangeEvent(object sender, System.EventArgs e)
        {
            // Because two passwords can be revealed at once, we have to handle button text changes manually.
            HoverPinLabel.Button1Content = HoverPinLabel.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverPinLabel.Button1Icon = Application.Current.Resources[
                HoverPinLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        /// <summary>
        /// Hiding doesn't touch the date filled; only revealing does. The label shows the view
        /// model's stored code, which is passed in explicitly.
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
                UpdateDateFilled();
                HoverVerificationLabel.ShowPlaintextPassword(ViewModel.VerificationCode);
                HoverVerificationLabel.Button1Content = Strings.Hide;
                HoverVerificationLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// Mirrors the security code toggle for the PIN label, using the stored PIN and the same
        /// reveal and hide strings and icons on Button1.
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
                UpdateDateFilled();
                HoverPinLabel.ShowPlaintextPassword(ViewModel.Pin);
                HoverPinLabel.Button1Content = Strings.Hide;
                HoverPinLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// The edit box variant uses Button2, and ShowPlaintextPassword takes no argument, so it
        /// reveals whatever is currently typed in the box rather than the stored value.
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
                UpdateDateFilled();
                HoverVerificationBox.ShowPlaintextPassword();
                HoverVerificationBox.Button2Content = Strings.Hide;
                HoverVerificationBox.Button2Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        /// <summary>
        /// Same toggle as the security code box, applied to the PIN box's Button2.
        /// </summary>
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
                UpdateDateFilled();
                HoverPinBox.ShowPlaintextPassword();
                HoverPinBox.Button2Content = Strings.Hide;
                HoverPinBox.Button2Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }

        private void HoverVerificationBox_OnVisibilityChangeEvent(object sender, System.EventArgs e)
        {
            // Because two passwords can be revealed at once, we have to handle button text changes manually.
            HoverVerificationBox.Button2Content = HoverVerificationBox.RevealPassword? Strings.Hide : Strings.Reveal;
            HoverVerificationBox.Button2Icon = Application.Current.Resources[
                HoverVerificationBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        private void HoverPinBox_PasswordVisibilityChangeEvent(object sender, System.EventArgs e)
        {
            // Because two passwords can be revealed at once, we have to handle button text changes manually.
            HoverPinBox.Button2Content = HoverPinBox.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverPinBox.Button2Icon = Application.Current.Resources[
                HoverPinBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        /// <summary>
        /// The inputs are emptied before the cancel command runs, so the edited values don't stay
        /// in the controls.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            ClearInputFields();
            ViewModel.CancelEditCommand.Execute(null);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveItem();
        }

        /// <summary>
        /// Saves the item from the values in the input fields.
        /// </summary>
        protected override void SaveItem()
        {
            // Reads every field from the edit controls rather than from the view model.
            var cardholder = CardholderTextBox.Text;
            // Uses UnformattedText rather than Text, the same property the text changed handler
            // sends to the view model.
            var cardNumber = CardNumberTextBox.UnformattedText;
            // A failed parse leaves the value at 0, so an empty or non-numeric month or year
            // reaches SaveVaultItem as 0.
            int.TryParse(ExpiryMonthBox.Text, out var exMonth);
            int.TryParse(ExpiryYearBox.Text, out var exYear);
            // The secrets are read from each control's inner PasswordBox.
            var verificationCode = HoverVerificationBox.PasswordBox.Password;
            var pin = HoverPinBox.PasswordBox.Password;
            var zipCode = ZipCodeTextBox.Text;
            var notes = NotesEdit.Text;

            ViewModel.SaveVaultItem(cardholder, cardNumber, verificationCode, exMonth, exYear, pin, zipCode, notes);

            // Runs after SaveVaultItem returns, so the values are still in the controls while the
            // save call runs.
            ClearInputFields();
        }

        private void CardNumberTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {

            // The view model only gets numbers of at least four unformatted characters. For
            // example, "4111" is sent but "411" is not, so deleting down to three digits leaves
            // the last value of four or more in the view model.
            if (CardNumberTextBox.UnformattedText.Length >= 4)
            {
                ViewModel.CardNumberUpdate(CardNumberTextBox.UnformattedText);
            }

            if (ViewModel.EditMode)
            {
                ViewModel.HasUnsavedChanges = true;
            }
        }

        /// <summary>
        /// Spaces are removed first, so "4111 1111" passes. All returns true for an empty string,
        /// so empty input counts as numeric.
        /// </summary>
        private bool IsNumeric(string s)
        {
            return s.Replace(" ", "").All(char.IsDigit);
        }

        private void CardNumberTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cancels typed text containing anything other than digits and spaces.
            e.Handled = !IsNumeric(e.Text);
        }

        /// <summary>
        /// Non-text data is always rejected. Text is rejected if any character other than a digit
        /// or space is present, so "4111-1111" is refused because of the hyphen.
        /// </summary>
        private void CardNumberTextBox_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                var clipboardContent = (string)e.DataObject.GetData(typeof(string));
                if (!IsNumeric(clipboardContent))
                    e.CancelCommand();
            }
            else
            {
                e.CancelCommand();
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.EditCommand.Execute(null);
        }

        private void ExpiryMonth_Changed(object sender, RoutedEventArgs e)
        {
            // The hint shows only while the box is empty.
            expiryMonthBoxHintText.Visibility = ExpiryMonthBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            SetHasUnsavedChanges();
        }

        private void ExpiryYear_Changed(object sender, RoutedEventArgs e)
        {
            expiryYearBoxHintText.Visibility = ExpiryYearBox.Text.Length > 0 ? Visibility.Hidden : Visibility.Visible;
            SetHasUnsavedChanges();
        }

        private void ExpiryMonthBox_Focus_Out(object sender, RoutedEventArgs e)
        {
            // Text that is empty, unparsable or zero, such as "00", is cleared. A single digit is
            // padded, so "7" becomes "07", while "12" is left as it is.
            int.TryParse(ExpiryMonthBox.Text, out var month);
            if (month == 0)
            {
                ExpiryMonthBox.Text = "";
                return;
            }

            if (ExpiryMonthBox.Text.Length == 1)
            {
                ExpiryMonthBox.Text = "0" + month.ToString();
            }
        }

        private void ExpiryYearBox_Focus_Out(object sender, RoutedEventArgs e)
        {
            // Only a two-digit year is expanded, by prefixing the first two digits of the current
            // year. Entries of any other length stay as typed.
            if (ExpiryYearBox.Text.Length == 2)
            {
                ExpiryYearBox.Text = System.DateTime.Today.Year.ToString().Substring(0, 2) + ExpiryYearBox.Text;
            }
        }

        private void ExpiryMonthBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The candidate value is built by appending the typed text to the end of the current
            // text, ignoring the caret position and any selection. For example, "1" followed by
            // "3" gives 13, which is rejected, while "1" followed by "2" gives 12, which is
            // accepted.
            if (IsNumeric(e.Text))
            {
                //Limit to max month 12.
                int.TryParse(ExpiryMonthBox.Text + (e.Text), out var currentValue);
                e.Handled = currentValue > 12;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void ExpiryYearBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsNumeric(e.Text);
        }

        private void NotesEdit_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Keeps the view model's note length count in step with every edit.
            ViewModel.NoteEditCount = NotesEdit.TextLength();
        }

        private void HoverVerificationBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetHasUnsavedChanges();
        }

        private void HoverPinBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetHasUnsavedChanges();
        }

        private void CardholderTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetHasUnsavedChanges();
        }

        private void ZipCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SetHasUnsavedChanges();
        }

        private void SetHasUnsavedChanges()
        {
            // Changes count as unsaved only in edit mode, so filling or clearing the controls
            // outside edit mode leaves HasUnsavedChanges as it was.
            if (ViewModel.EditMode)
            {
                ViewModel.HasUnsavedChanges = true;
            }
        }

        private void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the share dialog for the current item.
            ShowShareDialog();
        }
    }
}
