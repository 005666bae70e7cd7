/*
 * Code-behind for the login item detail view. Changes on the view model drive scrolling and the
 * switch into edit mode, which loads the stored password into the editable box. Plaintext
 * passwords are fetched as DisposableString values inside using blocks, and any char arrays copied
 * from them are zeroed. Copy actions go out as UpdateClipboardMessage through the default
 * messenger. The name box drives a suggestions popup, and a lazily built generator page fills the
 * password box through a routed command.
 */
using ObroRia.App.Behaviors;
using ObroRia.App.Extensions;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Enums;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Common;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.ViewModels.Messages;
using DisposableString = ObroRia.Common.DisposableString;
using Strings = ObroRia.ViewModels.Resources.Strings;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class LoginItemDetailPage
    {
        private LoginItemDetailViewModel ViewModel => DataContext as LoginItemDetailViewModel;

        public LoginItemDetailPage()
        {
            InitializeComponent();
            // PropertyChanged is subscribed once for the page's lifetime and needs DataContext
            // already set by InitializeComponent.
            ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
            // SuggestionPopulated is attached on Loaded and detached on Unloaded. Focus is
            // therefore only moved while the page is loaded, and repeated load/unload cycles do
            // not stack handlers.
            Loaded += (s, e) => { ViewModel.SuggestionPopulated += SuggestionPopulatedHandler; };
            Unloaded += (s, e) => { ViewModel.SuggestionPopulated -= SuggestionPopulatedHandler;};
        }

        public override void AddNewVaultItem()
        {
            ViewModel.AddNewVaultItem();
        }
        
        #region Event handling

        private void SuggestionPopulatedHandler(object sender, EventArgs e)
        {
            // Once suggestions are filled in, keyboard focus goes to the Login field.
            Keyboard.Focus(Login);
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals(nameof(ViewModel.VaultItem)))
            {
                // Dispatcher.Invoke runs the scroll synchronously on the page's UI thread, so a
                // newly shown item starts at the top.
                Dispatcher.Invoke(() =>
                {
                    ScrollViewer.ScrollToTop();
                });
            }
            else if (args.PropertyName.Equals(nameof(ViewModel.EditMode)))
            {
                EditModeChanged();
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // The password is taken as a disposable copy and released right after the strength
            // update; if there is no view model, nothing is computed.
            using (var disposablePassword = HoverPasswordBox.PasswordBox.DisposablePassword())
            {
                ViewModel?.UpdatePasswordStrength(disposablePassword);
            }
        }

        /// <summary>
        /// Write-only switch that enables or disables Cancel and Save together; the two handlers
        /// below turn both off while they work.
        /// </summary>
        private bool EditButtonsEnabled
        {
            set
            {
                CancelButton.IsEnabled = value;
                SaveButton.IsEnabled = value;
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            EditButtonsEnabled = false;
            // Clearing the box first means the edited password does not stay in the control once
            // the edit is cancelled.
            HoverPasswordBox.Clear();
            ViewModel?.CancelEditCommand.Execute(null);
            Favicon.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            EditButtonsEnabled = true;
        }
        
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            EditButtonsEnabled = false;
            // Password and notes are read before the box is cleared; reversing that order would
            // save an empty password.
            var password = HoverPasswordBox.PasswordBox.Password;
            var notes = EditGrid_Notes.Text;
            ViewModel?.SaveVaultItem(new DecryptedLoginItemContent(password, notes));
            HoverPasswordBox.Clear();
            Favicon.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
            EditButtonsEnabled = true;
        }
        
        private void RevealPasswordClick(object sender, RoutedEventArgs e)
        {
            // RevealPassword holds the current state, so each click flips between hidden and shown
            // and sets the button to the opposite action.
            if (HoverPasswordLabel.RevealPassword)
            {
                HoverPasswordLabel.HidePassword();
                HoverPasswordLabel.Button1Content = Strings.Reveal;
                HoverPasswordLabel.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                // The stored password is fetched only when revealing, and it is disposed as soon
                // as the label has taken it.
                using (var password = ViewModel.GetLoginItemPassword())
                {
                    HoverPasswordLabel.ShowPlaintextPassword(password);
                }
                HoverPasswordLabel.Button1Content = Strings.Hide;
                HoverPasswordLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }
        
        private void RevealPasswordBoxClick(object sender, RoutedEventArgs e)
        {
            if (HoverPasswordBox.RevealPassword)
            {
                HoverPasswordBox.HidePassword();
                HoverPasswordBox.Button1Content = Strings.Reveal;
                HoverPasswordBox.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
            }
            else
            {
                // The box reveals its own typed text, so no view-model call is needed.
                HoverPasswordBox.ShowPlaintextPassword();
                HoverPasswordBox.Button1Content = Strings.Hide;
                HoverPasswordBox.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
            }
        }
        
        private void CopyPasswordClick(object sender, RoutedEventArgs e)
        {
            using (var plaintextPassword = ViewModel.GetLoginItemPassword())
            {
                if (plaintextPassword == null)
                {
                    return;
                }
                
                var chars = plaintextPassword.GetChars();
                // Password copies pass true, while the website, login and notes copies below pass
                // false.
                Messenger.Default.Send(new UpdateClipboardMessage(new string(chars), true));
                // The temporary char array is zeroed once the message has been sent.
                Array.Clear(chars, 0, chars.Length);
                
            }
        }
        
        private void CopyWebsiteClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Website, false));
        }
        
        private void CopyLoginClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Login, false));
        }
        
        private void CopyNotesClick(object sender, RoutedEventArgs e)
        {
            Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes, false));
        }

        private void EditModeChanged()
        {
            // Only entering edit mode is handled: the stored password is loaded into the box and
            // the name box takes focus. Clearing the box is left to Cancel and Save.
            if (ViewModel.EditMode)
            {
                using (var password = ViewModel.GetLoginItemPassword())
                {
                    HoverPasswordBox.SetPassword(password, true);
                }
                NameTextBox.Focus();
            }
        }
        
        private void HoverPasswordBox_onVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverPasswordLabel.Button1Content = HoverPasswordLabel.RevealPassword ? Strings.Hide : Strings.Reveal;
            // Both values are re-derived from RevealPassword; for example, true gives the Hide
            // text and the hide icon.
            HoverPasswordLabel.Button1Icon = Application.Current.Resources[HoverPasswordLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }
        
        private void HoverPasswordBox_OnPasswordVisibilityChangeEvent(object sender, EventArgs e)
        {
            HoverPasswordBox.Button1Content = HoverPasswordBox.RevealPassword ? Strings.Hide : Strings.Reveal;
            HoverPasswordBox.Button1Icon = Application.Current.Resources[HoverPasswordBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
        }

        private void GeneratePasswordClick(object sender, RoutedEventArgs e)
        {
            PasswordGenerator.IsOpen = true;
        }

        private void FillPassword_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Only a DisposableString parameter is taken. Anything else leaves the event unhandled
            // so it keeps routing.
            if (e.Parameter is DisposableString password)
            {
                // The generated password goes in with false as the flag, whereas entering edit
                // mode passes true; the generator popup is then closed.
                HoverPasswordBox.SetPassword(password, false);
                PasswordGenerator.IsOpen = false;
                e.Handled = true;
            }
        }

        private void FillWebsiteClick(object sender, RoutedEventArgs e)
        {
            ViewModel.FillVaultItemCommand.Execute(null);
        }

        private void PasswordGenerator_Opened(object sender, EventArgs e)
        {
            // The generator page is built on the first opening and reused after that.
            if (PasswordGeneratorFrame.Content == null)
            {
                PasswordGeneratorFrame.Content = new PasswordGeneratorPage();
            }
        }
        
        private void ItemSuggestionListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ItemSuggestionsPopup.IsOpen = false;
            e.Handled = true;
        }

        private void NameTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The && short-circuits, so suggestions are only computed in edit mode, and the popup
            // opens only when SetItemSuggestions returns true.
            ItemSuggestionsPopup.IsOpen = ViewModel.EditMode && ViewModel.SetItemSuggestions();
            e.Handled = true;
        }
        
        private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Leaving the name box always closes the suggestions popup.
            ItemSuggestionsPopup.IsOpen = false;
            e.Handled = true;
        }

        #endregion
    }
}
