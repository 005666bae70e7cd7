/*
 * Collects a key typed across five boxes of five characters and hands the joined string to the
 * view model. Each text change moves focus forward when a box fills or back when it empties, then
 * re-validates. Border colours mark the key as incomplete, valid or invalid, and continuing is
 * enabled only for a key the view model verifies. Pasting into any box spreads the clipboard key
 * across all five boxes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using ObroRia.Common.Extensions;
using ObroRia.ViewModels.Client.Login;

namespace ObroRia.App.Pages.Client.Login
{
    /// <summary>
    /// Interaction logic for EnterNewDeviceKeyPage.xaml
    /// </summary>
    public partial class EnterNewDeviceKeyPage : Page
    {
        /// <summary>
        /// Colour strings are turned into border brushes by SetTextBoxColour; the default colour is
        /// restored whenever a box loses focus.
        /// </summary>
        private static readonly string TextBoxDefaultColour = "#c3c3c3";
        private static readonly string TextBoxHightlightColour = "#50bbff";
        private static readonly string TextBoxValidColour = "#a8c957";
        private static readonly string TextBoxInvalidColour = "#df4949";
        private EnterNewDeviceKeyViewModel ViewModel => DataContext as EnterNewDeviceKeyViewModel;
        /// <summary>
        /// This order decides which box each pasted chunk lands in and how the key is joined, so it
        /// must run from TextBox1 to TextBox5.
        /// </summary>
        private List<TextBox> TextBoxes;

        public EnterNewDeviceKeyPage()
        {
            InitializeComponent();

            TextBoxes = new List<TextBox>
            {
                TextBox1,
                TextBox2,
                TextBox3,
                TextBox4,
                TextBox5
            };

            foreach (var tb in TextBoxes)
            {
                DataObject.AddPastingHandler(tb, HandlePaste);
            }
        }

        private void HandlePaste(object sender, DataObjectPastingEventArgs e)
        {
            // With no Unicode text, even after conversion, or with an empty string, the handler
            // returns without cancelling, so the normal paste goes ahead.
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
                return;

            var properFormatKey = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

            if (string.IsNullOrEmpty(properFormatKey))
                return;

            properFormatKey = properFormatKey.ToUpperInvariant();

            // some people may copy the entire key string from the "technical details" at the end of the user document
            // so remove the "BEAR" prefix and be forgiving about hypens

            if (properFormatKey.StartsWith("BEAR") && properFormatKey.Length >= 4)
                properFormatKey = properFormatKey.Substring(4);

            // Hyphens are removed before the key is cut into five-character chunks, and the index
            // guard drops chunks beyond the fifth box; for example ABCDE-FGHIJ fills the first two
            // boxes. Each Text assignment raises TextChanged, so focus and validation follow.
            properFormatKey.Replace("-", "").Chunk(5).Pad(5, "").Each((s, i) => { if (i < TextBoxes.Count) TextBoxes[i].Text = s; });

            // Cancelling stops WPF from also inserting the raw clipboard text into the focused
            // box.
            e.CancelCommand();
        }

        private string GetNewDeviceKey()
        {
            return string.Join("", TextBoxes.Select(t => t.Text));
        }

        private void SetTextBoxColour(string colour)
        {
            var c = new BrushConverter().ConvertFromString(colour) as SolidColorBrush;

            foreach (var tb in TextBoxes)
            {
                tb.BorderBrush = c;
            }
        }

        private void ValidateNewDeviceKey()
        {
            // all five textboxes are completed
            if (!TextBoxes.All(t => t.Text.Length == 5))
            {
                // Any box holding other than exactly five characters skips verification and keeps
                // continuing disabled.
                SetTextBoxColour(TextBoxHightlightColour);
                ContinueButton.IsEnabled = false;
                return;
            }

            var newDeviceKey = GetNewDeviceKey();

            var isValid = ViewModel.VerifyNewDeviceKey(newDeviceKey);

            SetTextBoxColour(isValid ? TextBoxValidColour : TextBoxInvalidColour);

            ContinueButton.IsEnabled = isValid;
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                // Focus does not move forward from the last box or back from the first one.
                if (tb.Text.Length >= 5 && tb != TextBox5)
                {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
                else if (tb.Text.Length == 0 && tb != TextBox1)
                {
                    tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                }

                ValidateNewDeviceKey();
            }
        }

        private void TextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ValidateNewDeviceKey();
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Leaving a box resets every border, and returning to a box re-runs validation to
            // bring back the colour for the current key.
            SetTextBoxColour(TextBoxDefaultColour);
        }

        private void ContinueButton_Click(object sender, RoutedEventArgs e)
        {
            Continue();
        }

        private void ShowMoreInstructionsButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Win32Exception from opening the help link is caught and ignored, so the page
                // stays usable.
                Process.Start(ViewModel.HelpLink);
            }
            catch (Win32Exception)
            {
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            TextBox1.Focus();
        }

        private void Page_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && ContinueButton.IsEnabled)
            {
                // Enter continues only while a key box has focus and the key is verified, which is
                // when the button is enabled.
                if (TextBoxes.Any(t => t.IsFocused))
                {
                    Continue();
                }
            }
        }

        private void Continue()
        {
            ViewModel.ContinueCommand.Execute(GetNewDeviceKey());
        }
    }
}
