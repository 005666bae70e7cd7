/*
 * Regroups whatever is typed into fixed-length blocks joined by Separator, by default four blocks
 * of four with a two-space separator. Format lists the block lengths split by '-', and ParseFormat
 * caches them in _formats. Every TextChanged runs UpdateText, which strips separators and spaces,
 * publishes the bare characters as UnformattedText, rebuilds the grouped text and puts the caret
 * back on the same character. Every SelectionChanged runs UpdateSelection, which moves the caret
 * off the inside of a separator in the direction it was travelling, using _previousCaret to tell
 * that direction.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Controls
{
    public class FormattedTextBox : TextBox
    {
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register(nameof(Format),
            typeof(string),
            typeof(FormattedTextBox), new PropertyMetadata("4-4-4-4", FormatUpdatedEvent));

        public static readonly DependencyProperty SeparatorProperty = DependencyProperty.Register(nameof(Separator),
            typeof(string), typeof(FormattedTextBox), new PropertyMetadata("  ", SeparatorUpdatedEvent));

        /// <summary>
        /// Read-only to callers: only this class and subclasses set it, through the key.
        /// </summary>
        private static readonly DependencyPropertyKey UnformattedTextPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(UnformattedText), typeof(string), typeof(FormattedTextBox),
                new PropertyMetadata(""));

        public static readonly DependencyProperty UnformattedTextProperty = UnformattedTextPropertyKey.DependencyProperty;

        private List<string> _formats;
        private int _previousCaret;

        private static void FormatUpdatedEvent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FormattedTextBox textBox))
            {
                return;
            }

            textBox.ParseFormat();
            textBox.UpdateText();
        }

        private static void SeparatorUpdatedEvent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FormattedTextBox textBox))
            {
                return;
            }

            textBox.UpdateText();
        }

        public FormattedTextBox()
        {
            ParseFormat();
            TextChanged += (sender, args) => UpdateText();
            SelectionChanged += (sender, args) => UpdateSelection();
        }

        public string Format
        {
            // Falls back to "4-4-4-4" when the value is null, so ParseFormat never splits null.
            get => (string)(GetValue(FormatProperty) ?? FormatProperty.DefaultMetadata.DefaultValue);
            set => SetValue(FormatProperty, value);
        }

        public string Separator
        {
            get => (string)GetValue(SeparatorProperty);
            set => SetValue(SeparatorProperty, value);
        }

        public string UnformattedText
        {
            get => (string)GetValue(UnformattedTextProperty);
            protected set => SetValue(UnformattedTextPropertyKey, value);
        }

        public void ParseFormat()
        {
            _formats = new List<string>(Format.Split('-'));
        }

        public void UpdateText()
        {
            var localCaretIndex = CaretIndex;
            // The caret is mapped into the bare text by removing the separators before it: in
            // "1234  56" with the caret at 8, one separator precedes it, giving 6.
            var numSeparators = Regex.Matches(Text.Substring(0, localCaretIndex), Separator).Count;
            localCaretIndex -= numSeparators * Separator.Length;
            // Plain spaces are removed too, so UnformattedText never contains them.
            var unformattedText = Text.Replace(Separator, "").Replace(" ", "");
            UnformattedText = unformattedText;
            var result = "";
            var prevLength = 0;
            // Each numeric entry takes its slice of the bare text and non-numeric entries are
            // skipped. For "123456" under the default format: "1234", then a separator and "56",
            // and the third block adds nothing because 6 is less than 8.
            foreach (var format in _formats)
            {
                if (int.TryParse(format, out var formatLength) && unformattedText.Length >= prevLength)
                {
                    // A separator goes in only when characters remain after the earlier blocks, so
                    // the text never ends with one; the caret moves past it only when it lies
                    // before the caret, e.g. bare caret 6 becomes 8 above.
                    if (prevLength > 0 && unformattedText.Length > prevLength)
                    {
                        result += Separator;
                        if (result.Length < localCaretIndex + Separator.Length)
                        {
                            localCaretIndex += Separator.Length;
                            numSeparators--;
                        }
                    }

                    if (unformattedText.Length < formatLength + prevLength)
                    {
                        result += unformattedText.Substring(prevLength);
                    }
                    else
                    {
                        result += unformattedText.Substring(prevLength, formatLength);
                    }

                    prevLength += formatLength;
                }
            }

            // Characters beyond the sum of the block lengths are appended with no separator, e.g.
            // a 17th character under "4-4-4-4".
            if (prevLength < unformattedText.Length)
            {
                result += unformattedText.Substring(prevLength);
            }

            Text = result;
            CaretIndex = localCaretIndex;
        }

        public void UpdateSelection()
        {
            // Skipped while a range is selected. Each block spans from its start to its end
            // inclusive, and only positions strictly inside a separator after any block but the
            // last are moved: with the default separator the first block covers 0 to 4, so a caret
            // at 5 arriving from 6 goes back to 4, and arriving from 4 goes on to 6 if the text is
            // longer than 6. A one-character separator has no inside positions, so nothing moves.
            if (SelectionLength >= 1)
            {
                return;
            }

            var caret = CaretIndex;
            var caretDiff = caret - _previousCaret;
            var separatorLength = Separator.Length;

            var currLength = 0;
            var numFormats = 0;
            foreach (var format in _formats)
            {
                if (int.TryParse(format, out var formatLength))
                {
                    if (caret >= currLength && caret <= currLength + formatLength)
                    {
                        currLength += formatLength + separatorLength;
                        numFormats++;
                        continue;
                    }

                    if (caret > currLength + formatLength && caret < currLength + formatLength + separatorLength &&
                        numFormats < _formats.Count - 1)
                    {
                        if (caretDiff < 0)
                        {
                            CaretIndex -= separatorLength - 1;
                            _previousCaret = CaretIndex;
                        }
                        else if (Text.Length > caret + separatorLength - 1)
                        {
                            CaretIndex += separatorLength - 1;
                            _previousCaret = CaretIndex;
                        }
                    }

                    currLength += formatLength + separatorLength;
                    numFormats++;
                }
            }

            // Recorded on every pass so the next call can tell which way the caret moved.
            _previousCaret = CaretIndex;
        }
    }
}
