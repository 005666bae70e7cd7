/*
 * Code-behind for the login item detail page, bridging its view model and controls for viewing,
 * editing, copying and filling one login. View-model changes to the item and to edit mode are
 * handled here, and are queued in AfterLoadedActions when they arrive before the page is loaded. A
 * password typed into HoverPasswordBox goes to the view model only when the item is saved. Copy
 * and fill actions go out as UpdateClipboardMessage instances and also mark the item as used. A 50
 * ms dispatcher timer tracks the 30-second OTP window, drives the expiry rings and replays the
 * expiry animation at each rollover.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.App.Controls;
using ObroRia.App.Extensions;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Resources;

namespace ObroRia.App.Pages.Client.VaultItemDetailPages
{
    public partial class LoginItemDetailPage
	{
		private LoginItemDetailViewModel ViewModel => DataContext as LoginItemDetailViewModel;

		public LoginItemDetailPage()
		{
			InitializeComponent();
			// Subscribed here as well as on Loaded, so changes raised during construction are
			// seen. Loaded removes this handler before adding it again, so it is never attached
			// twice.
			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
			StartOTPTimer();
		}
		private void LoginItemDetailPage_Loaded(object sender, RoutedEventArgs e)
		{
			ViewModel.SuggestionPopulated += SuggestionPopulatedHandler;
			ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
			ViewModel.PropertyChanged += ViewModelOnPropertyChanged;
		}

		private void LoginItemDetailPage_Unloaded(object sender, RoutedEventArgs e)
		{
			ViewModel.PropertyChanged -= ViewModelOnPropertyChanged;
			ViewModel.SuggestionPopulated -= SuggestionPopulatedHandler;
		}

		public override void AddNewVaultItem()
		{
			ViewModel.AddNewVaultItem();
		}
		private void SuggestionPopulatedHandler(object sender, EventArgs e)
		{
			Keyboard.Focus(Login);
		}

		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			// When the item changes, the page scrolls back to the top. When edit mode changes, the
			// password box is prepared. Either action is deferred if the page is not loaded yet.
			if (args.PropertyName.Equals(nameof(LoginItemDetailViewModel.VaultItem)))
			{
				if (IsLoaded)
				{
					Dispatcher.Invoke(() => { this.ScrollViewer.ScrollToTop(); });
				}
				else
				{
					AfterLoadedActions.Enqueue(() => { this.Dispatcher.Invoke(() => { this.ScrollViewer.ScrollToTop(); }); });
				}
			}
			else if (args.PropertyName.Equals(nameof(LoginItemDetailViewModel.EditMode)))
			{
				if (IsLoaded)
				{
					EditModeChanged();
				}
				else
				{
					AfterLoadedActions.Enqueue(EditModeChanged);
				}
			}
		}
		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			// The plaintext is exposed only inside this using block. Any edit, including one made
			// by code, marks the item as changed.
			using (var password = this.HoverPasswordBox.PasswordBox.DisposablePassword())
			{
				this.ViewModel?.UpdatePasswordStrength(password);
			}
			ViewModel.HasUnsavedChanges = true;
		}

		private bool EditButtonsEnabled
		{
			set
			{
				this.CancelButton.IsEnabled = value;
				// Set as the current value, so the button still follows the form check.
				this.SaveButton.SetCurrentValue(IsEnabledProperty, value);
			}
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			// Both buttons are disabled while the cancel runs, so the user cannot start a second
			// cancel or a save at the same time. The password box is cleared so no typed secret
			// stays behind.
			EditButtonsEnabled = false;
			HoverPasswordBox.Clear();
			ViewModel?.CancelEditCommand.Execute(null);
			// Moves focus off the edited fields.
			this.Favicon.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
			EditButtonsEnabled = true;
		}

		private void SaveButton_Click(object sender, RoutedEventArgs e)
		{
			SaveItem();
		}

		protected override void SaveItem()
		{
			EditButtonsEnabled = false;
			// The OTP value already accepted takes precedence. If there is none, valid raw input
			// is used with its spaces removed, for example "ABCD EFGH" becomes "ABCDEFGH". If
			// neither applies, an empty string is saved.
			var password = HoverPasswordBox.PasswordBox.Password;
			var otpSecret = "";
			if (!string.IsNullOrEmpty(ViewModel.OTP))
			{
				otpSecret = ViewModel.OTP;
			}
			else if (ViewModel.IsOTPSecretInputValid)
			{
				otpSecret = ViewModel.OTPSecretInput.Replace(" ", "");
			}
			var note = NotesEdit.Text;
			ViewModel?.SaveVaultItem(password, otpSecret, note);
			HoverPasswordBox.Clear();
			this.Favicon.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
			EditButtonsEnabled = true;
		}

		private void RevealPasswordClick(object sender, RoutedEventArgs e)
		{
			// Toggles the view-mode label between hidden and shown. The plaintext from the view
			// model is disposed as soon as the label has been given it.
			if (HoverPasswordLabel.RevealPassword)
			{
				this.HoverPasswordLabel.HidePassword();
				this.HoverPasswordLabel.Button1Content = Strings.Reveal;
				this.HoverPasswordLabel.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
			}
			else
			{
				UpdateDateFilled();
				var plaintext = this.ViewModel.GetLoginItemPassword();
				this.HoverPasswordLabel.ShowPlaintextPassword(plaintext);
				plaintext.Dispose();
				this.HoverPasswordLabel.Button1Content = Strings.Hide;
				this.HoverPasswordLabel.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
			}
		}

		private void RevealPasswordBoxClick(object sender, RoutedEventArgs e)
		{
			if (HoverPasswordBox.RevealPassword)
			{
				this.HoverPasswordBox.HidePassword();
				this.HoverPasswordBox.Button1Content = Strings.Reveal;
				this.HoverPasswordBox.Button1Icon = Application.Current.Resources["action_reveal_password_icon"] as Style;
			}
			else
			{
				UpdateDateFilled();
				this.HoverPasswordBox.ShowPlaintextPassword();
				this.HoverPasswordBox.Button1Content = Strings.Hide;
				this.HoverPasswordBox.Button1Icon = Application.Current.Resources["action_hide_password_icon"] as Style;
			}
		}

		private void CopyPasswordClick(object sender, RoutedEventArgs e)
		{
			// The using block disposes the secure password even on the early return. The character
			// array is zeroed after the clipboard string is built.
			using (var passwd = ViewModel.GetLoginItemPassword())
			{
				if (passwd == null)
				{
					return;
				}
				UpdateDateFilled();
				var plaintext = passwd.GetChars();
				Messenger.Default.Send(new UpdateClipboardMessage(new string(plaintext), true));
				Array.Clear(plaintext, 0, plaintext.Length);
			}
		}

		private void CopyWebsiteClick(object sender, RoutedEventArgs e)
		{
			UpdateDateFilled();
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Website));
		}

		private void CopyLoginClick(object sender, RoutedEventArgs e)
		{
			UpdateDateFilled();
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Login));
		}

		private void CopyOTPClick(object sender, RoutedEventArgs e)
		{
			UpdateDateFilled();
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.OTPCurrentCode));
		}

		private void RemoveOTPClick(object sender, RoutedEventArgs e)
		{
			// Clears both the raw secret input and the accepted OTP value, which removes the OTP
			// from the item being edited.
			ViewModel.OTPSecretInput = null;
			ViewModel.OTP = null;
		}

		private void ScanQRCodeButtonClick(object sender, RoutedEventArgs e)
		{
			// The client window is hidden while the scan window is open. The listener stores the
			// scanned URL, refreshes the code at once and brings the client window back.
			var qrScanWindow = new QRScanWindow();
			qrScanWindow.OTPScannedListener = (otpURL)=> {
				ViewModel.OTP = otpURL;
				OTPExpired();
				App.Current.ClientWindow?.Show();
				App.Current.ClientWindow?.Activate();
			};
			qrScanWindow.Show();
			App.Current.ClientWindow?.Hide();
		}

		private void AcceptSecretButtonClick(object sender, RoutedEventArgs e)
		{
			ViewModel.OTP = ViewModel.OTPSecretInput.Replace(" ", "");
			OTPExpired();
		}

		private void CopyNotesClick(object sender, RoutedEventArgs e)
		{
			UpdateDateFilled();
			Messenger.Default.Send(new UpdateClipboardMessage(ViewModel.Notes));
		}

		private void UpdateDateFilled()
		{
			// Records use of the item at most once while the flag is set. It does nothing in edit
			// mode or for trashed items.
			if (!DateFilledHasBeenUpdated && !ViewModel.EditMode && !ViewModel.Trashed)
			{
				DateFilledHasBeenUpdated = true;
				ViewModel.UpdateDateFilled();
			}
		}

		private void EditModeChanged()
		{
			if (ViewModel.EditMode)
			{
				// Loads the stored password into the edit box. SetPassword can alter
				// PasswordStrength, so the value read beforehand is restored. Focus then goes to
				// the name field.
				using (var passwd = ViewModel.GetLoginItemPassword())
				{
					var oldStrength = ViewModel.PasswordStrength;
					this.HoverPasswordBox.SetPassword(passwd, true);
					ViewModel.PasswordStrength = oldStrength;
				}
				NameTextBox.Focus();
			}
		}
		private void HoverPasswordBox_onVisibilityChangeEvent(object sender, EventArgs e)
		{
			// Keeps the button text and icon in step with the label's actual reveal state when
			// that state changes outside the reveal button's click handler.
			this.HoverPasswordLabel.Button1Content = this.HoverPasswordLabel.RevealPassword ? Strings.Hide :  Strings.Reveal;
			this.HoverPasswordLabel.Button1Icon = Application.Current.Resources[this.HoverPasswordLabel.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
		}

		private void HoverPasswordBox_OnPasswordVisibilityChangeEvent(object sender, EventArgs e)
		{
			this.HoverPasswordBox.Button1Content = this.HoverPasswordBox.RevealPassword ? Strings.Hide : Strings.Reveal;
			this.HoverPasswordBox.Button1Icon = Application.Current.Resources[this.HoverPasswordBox.RevealPassword ? "action_hide_password_icon" : "action_reveal_password_icon"] as Style;
		}

		private void GeneratePasswordClick(object sender, RoutedEventArgs e)
		{
			PasswordGenerator.IsOpen = true;
		}

		private void FillPassword_OnExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			// Only a GeneratedPassword parameter is handled. In that case its precomputed strength
			// is used, the generator popup closes and the command is marked handled.
			if (e.Parameter is Models.Passwords.GeneratedPassword password)
			{
				HoverPasswordBox.SetPassword(password.Password, false);
				ViewModel.PasswordStrength = password.Strength;
				PasswordGenerator.IsOpen = false;
				e.Handled = true;
			}
		}

		private void LoginClicked(object sender, RoutedEventArgs e)
		{
			UpdateDateFilled();
		}

		private void FillWebsiteClick(object sender, RoutedEventArgs routedEventArgs)
		{
		    ViewModel.FillVaultItemCommand.Execute(null);
		    UpdateDateFilled();
		}

		private void PasswordGenerator_Opened(object sender, EventArgs e)
		{
			// The generator page is created on first open and reused after that.
			if (PasswordGeneratorFrame.Content == null)
			{
				PasswordGeneratorFrame.Content = new PasswordGeneratorPage();
			}
		}

		private void NameTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Suggestions are shown only in edit mode and only when the view model reports that it
			// has some.
			ItemSuggestionsPopup.IsOpen = ViewModel.EditMode && ViewModel.SetItemSuggestions();
			e.Handled = true;
		}
		private void NotesEdit_TextChanged(object sender, TextChangedEventArgs e)
		{
			ViewModel.NoteEditCount = NotesEdit.TextLength();
		}

		private void NameTextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			ItemSuggestionsPopup.IsOpen = false;
			this.itemSuggestionListBox.UnselectAll();
			e.Handled = true;
		}

		private void NameTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Arrow keys move the selection within the range -1 to Count-1. With 3 items, Down
			// from -1 selects 0 and stays at 2 at the end. Up from 0 goes back to -1, which means
			// no selection.
			if (ItemSuggestionsPopup.IsOpen == true)
			{
				if (e.Key == Key.Up || e.Key == Key.Down)
				{
					if (e.Key == Key.Down)
					{
						this.itemSuggestionListBox.SelectedIndex = Math.Min(this.itemSuggestionListBox.SelectedIndex + 1, this.itemSuggestionListBox.Items.Count - 1);
					}
					else
					{
						this.itemSuggestionListBox.SelectedIndex = Math.Max(-1, this.itemSuggestionListBox.SelectedIndex - 1);
					}
				}
			}
			// Enter applies the selected suggestion only when the popup is open and an item is
			// selected.
			if (e.Key == Key.Return && ItemSuggestionsPopup.IsOpen && this.itemSuggestionListBox.SelectedIndex >= 0)
			{
				ViewModel.PopulateSelectedSuggestion(this.itemSuggestionListBox.SelectedIndex);
			}
		}

		private void ItemSuggestionListBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Finds the clicked ListBoxItem and gets its index by comparing each item in Items
			// with the container's content. Handling the preview event stops the normal click from
			// going on.
			var listboxitem = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (listboxitem != null)
			{
				int index = 0;
				foreach (var item in itemSuggestionListBox.Items)
				{
					if (item == listboxitem.Content)
					{
						break;
					}
					index++;
				}
				ViewModel.PopulateSelectedSuggestion(index);
			}
			e.Handled = true;
		}

		private void ShareButton_Click(object sender, RoutedEventArgs e)
		{
			ShowShareDialog();
		}

		private void OTPExpired()
		{
			// Gets the new code, then restarts both smoke-puff animations. Each end handler
			// collapses the view player.
			ViewModel.UpdateCurrentOTPCOde();
			OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Visible;
			OTPExpirySmokePuffAnimationPlayerView.Stop();
			OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Visible;
			this.OTPExpirySmokePuffAnimationPlayerEdit.Stop();
			OTPExpirySmokePuffAnimationPlayerView.Start();
			OTPExpirySmokePuffAnimationPlayerView.AnimationEnded += delegate {
				OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Collapsed;
			};					
			this.OTPExpirySmokePuffAnimationPlayerEdit.Start();
			OTPExpirySmokePuffAnimationPlayerEdit.AnimationEnded += delegate {
				OTPExpirySmokePuffAnimationPlayerView.Visibility = Visibility.Collapsed;
			};
		}

		public void StartOTPTimer()
		{
			// Set to 30 before the first tick, so the first tick never counts as an expiry,
			// because remainingTime is never above 30.
			ViewModel.OTPRemainingTime = 30;
			var OTPTimer = new System.Windows.Threading.DispatcherTimer();

			OTPTimer.Tick += delegate (object s, EventArgs ea)
			{
				// Seconds left in the current 30-second window of Unix time. At 1000.5 s, 1000.5 %
				// 30 = 10.5, so 19.5 s remain. At a rollover the value jumps up, for example from
				// 0.05 to 29.95, which makes the difference negative and triggers OTPExpired.
				var remainingTime = 30.0 - (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0) % 30;
				if (ViewModel.OTPRemainingTime - remainingTime < 0)
				{
					OTPExpired();
				}
				ViewModel.OTPRemainingTime = remainingTime;
				this.OTPExpiryRingView.Value = remainingTime;
				this.OTPExpiryRingEdit.Value = remainingTime;
			};
			OTPTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
			OTPTimer.Start();

			// The timer is paused while the page is unloaded and resumes when it is loaded again.
			Unloaded += (s, ea) => OTPTimer.Stop();
			Loaded += (s, ea) => OTPTimer.Start();
		}
	}
}
