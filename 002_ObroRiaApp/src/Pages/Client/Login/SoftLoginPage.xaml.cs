/*
 * Code-behind for a login page that takes an email, a password and, when the view model's
 * HasNewDeviceKey is false, a key typed across five text boxes. Focus moves between the five boxes
 * as each fills or empties, and each change checks the joined key with the view model and
 * recolours the box borders. Email, password and key changes decide whether the login button is
 * enabled, and Enter or the button passes the password to the view model's login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ObroRia.App.Extensions;
using ObroRia.App.Windows;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client.Login
{
	public partial class SoftLoginPage : Page
	{
		private List<TextBox> TextBoxes;

		public SoftLoginPage()
		{
			InitializeComponent();
			// The list order is the order in which the key parts are joined and the order in which
			// focus steps between boxes.
			TextBoxes = new List<TextBox> { TextBox1, TextBox2, TextBox3, TextBox4, TextBox5 };
		}

		private SoftLoginViewModel ViewModel => DataContext as SoftLoginViewModel;

		private static readonly string TextBoxDefaultColour = "#c3c3c3";
		private static readonly string TextBoxHightlightColour = "#50bbff";
		private static readonly string TextBoxValidColour = "#a8c957";
		private static readonly string TextBoxInvalidColour = "#df4949";

		private string GetNewDeviceKey()
		{
			// Five complete boxes of five characters give a 25-character key.
			return string.Join("", TextBoxes.Select(t => t.Text));
		}

		private void SetTextBoxColour(string colour)
		{
			var brushConverter = new BrushConverter();
			var brush = brushConverter.ConvertFromString(colour) as SolidColorBrush;

			foreach (var textBox in TextBoxes)
			{
				textBox.BorderBrush = brush;
			}
		}

		private bool ValidateNewDeviceKey()
		{
			// If any box holds other than five characters, the view model is not asked; borders
			// turn blue when a box has focus and grey otherwise.
			if (!TextBoxes.All(t => t.Text.Length == 5))
			{
				SetTextBoxColour(TextBoxes.Any(t => t.IsKeyboardFocused)
					? TextBoxHightlightColour
					: TextBoxDefaultColour);
				return false;
			}

			var valid = this.ViewModel.VerifyNewDeviceKey(GetNewDeviceKey());
			SetTextBoxColour(valid ? TextBoxValidColour : TextBoxInvalidColour);
			return valid;
		}

		private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!(sender is TextBox textBox))
			{
				return;
			}

			// Typing a fifth character moves focus forward, and clearing a box moves it back,
			// except past the last or first box.
			if (textBox.Text.Length >= 5 && textBox != TextBox5)
			{
				textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
			else if (textBox.Text.Length == 0 && textBox != TextBox1)
			{
				textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
			}

			ValidateNewDeviceKey();
		}

		private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			ValidateNewDeviceKey();
		}

		private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			// Moving to another box fires GotKeyboardFocus there, which re-validates and recolours
			// the borders after this reset.
			this.SetTextBoxColour(TextBoxDefaultColour);
		}

		private async Task LoginAsync()
		{
			// The password object is disposed only after the awaited login finishes.
			using (var password = PasswordBox.DisposablePassword())
			{
				await this.ViewModel.LoginAsync(password);
			}
		}

		private async void Page_KeyUp(object sender, KeyEventArgs e)
		{
			// Enter logs in only when the button is enabled and focus is in an email, password or
			// key box.
			if (e.Key != Key.Return || !LogInButton.IsEnabled)
			{
				return;
			}

			if (EmailTextBox.IsFocused || PasswordBox.IsFocused || TextBoxes.Any(t => t.IsFocused))
			{
				await this.LoginAsync();
			}
		}

		private async void LogInButton_Click(object sender, RoutedEventArgs e)
		{
			await this.LoginAsync();
		}

		private void Page_Loaded(object sender, RoutedEventArgs e)
		{
			var window = ((App)App.Current).ClientWindow;

			window.MinWidth = 800;
			window.MaxWidth = 800;
			window.Width = 800;
			window.MaxHeight = 620;
			window.Height = 620;
			window.ResizeMode = ResizeMode.NoResize;

			// Focus goes to the first input still needed: key, then email, then password.
			if (!ViewModel.HasNewDeviceKey)
			{
				TextBox1.Focus();
			}
			else if (string.IsNullOrEmpty(ViewModel.Email))
			{
				EmailTextBox.Focus();
			}
			else
			{
				PasswordBox.Focus();
			}
		}

		private void SetLoginButtonEnabled()
		{
			var validDeviceKey = true;
			// When HasNewDeviceKey is true, the key boxes are ignored and count as valid.
			if (!ViewModel.HasNewDeviceKey)
			{
				validDeviceKey = ValidateNewDeviceKey();
			}

			LogInButton.IsEnabled = validDeviceKey
			                        && PasswordBox.Password.Length > 0
			                        && EmailTextBox.Text.Length > 0;
		}

		private void EmailTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.ViewModel?.ClearValidationSummary();

			// Before the page loads, changes only clear the validation summary and leave the
			// button state unchanged.
			if (!this.IsLoaded)
			{
				return;
			}
			

			SetLoginButtonEnabled();
		}

		private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
		{
			this.ViewModel?.ClearValidationSummary();

			if (!IsLoaded)
			{
				return;
			}
			

			SetLoginButtonEnabled();
		}

		private void NewDeviceKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IsLoaded)
			{
				return;
			}

			SetLoginButtonEnabled();
		}
	}
}
