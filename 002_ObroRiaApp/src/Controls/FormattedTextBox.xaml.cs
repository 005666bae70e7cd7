/*
 * Regroups typed text into fixed-size chunks joined by a separator, for input such as grouped
 * codes. Format is split on '-' into group lengths, and any change to Format or Separator rewrites
 * the text. On each text change, UpdateText strips separators and spaces, stores the result in
 * UnformattedText, rebuilds the grouped text and moves the caret to match. On each caret move,
 * UpdateSelection steps the caret over separators, using the caret position saved from the
 * previous call to tell the direction.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;

namespace ObroRia.App.Controls
{
    public class FormattedTextBox : TextBox
    {
        #region Format DependencyProperty
        /// <summary>
        /// The default "4-4-4-4" gives four groups of four characters.
        /// </summary>
        public static readonly DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(FormattedTextBox), new PropertyMetadata("4-4-4-4", FormatUpdatedEvent));
        public string Format
        {
            get
            {
                // A null Format falls back to the registered default, so Split in ParseFormat
                // always gets a string.
                return (string)(GetValue(FormatProperty) ?? FormatProperty.DefaultMetadata.DefaultValue);
            }
            set
            {
                SetValue(FormatProperty, value);
            }
        }
        private static void FormatUpdatedEvent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FormattedTextBox _tmpTextBox)
            {
                _tmpTextBox.ParseFormat();
                _tmpTextBox.UpdateText();
            }
        }
        #endregion

        #region Separator DependencyProperty
        /// <summary>
        /// The default separator is two spaces. Spaces are also stripped on their own in
        /// UpdateText, so a separator made only of spaces never survives as content.
        /// </summary>
        public static readonly DependencyProperty SeparatorProperty = DependencyProperty.Register("Separator", typeof(string), typeof(FormattedTextBox), new PropertyMetadata("  ", SeparatorUpdatedEvent));
        public string Separator
        {
            get
            {
                return (string)GetValue(SeparatorProperty);
            }
            set
            {
                SetValue(SeparatorProperty, value);
            }
        }
        private static void SeparatorUpdatedEvent(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FormattedTextBox _tmpTextBox)
            {
                _tmpTextBox.UpdateText();
            }
        }
        #endregion

        #region UnformattedText DependencyProperty
        /// <summary>
        /// Only this class can set it, through the key. It holds the text with separators and
        /// spaces removed.
        /// </summary>
        private static readonly DependencyPropertyKey UnformattedTextPropertyKey = DependencyProperty.RegisterReadOnly("UnformattedText", typeof(string), typeof(FormattedTextBox), new PropertyMetadata(""));
        public static readonly DependencyProperty UnformattedTextProperty = UnformattedTextPropertyKey.DependencyProperty;
        public string UnformattedText
        {
            get
            {
                return (string)GetValue(UnformattedTextProperty);
            }
            protected set
            {
                SetValue(UnformattedTextPropertyKey, value);
            }
        }
        #endregion

        /// <summary>
        /// Group lengths from Format, including parts that are not numbers, which both loops skip.
        /// </summary>
        private List<string> _formats;
        /// <summary>
        /// The caret index at the end of the last UpdateSelection call; the difference from it
        /// gives the direction of movement.
        /// </summary>
        private int _previousCaret = 0;

        public FormattedTextBox()
        {
            ParseFormat();
            TextChanged += (sender, args) => UpdateText();
            SelectionChanged += (sender, args) => UpdateSelection();
        }

        public void ParseFormat()
        {
            _formats = new List<string>(Format.Split('-'));
        }

        public void UpdateText()
        {
            int _selectionStart = CaretIndex;

            // Separator is used as a regex pattern, and each match before the caret pulls the
            // caret back by one separator length.
            var _separatorRemoved = Regex.Matches(Text.Substring(0, _selectionStart), Separator);
            int _tmpSeparatorCount = _separatorRemoved.Count;
            _selectionStart -= _tmpSeparatorCount * Separator.Length;

            // All spaces are removed too, so the user cannot enter them as content.
            string _newString = Text.Replace(Separator, "").Replace(" ", "");

            UnformattedText = _newString;

            string _tmpNewText = "";
            int _tmpFormatIndex = 0;
            // For Format "4-4", Separator "  " and typed "12345" with the caret at 5, the first
            // group adds "1234". The second adds "  ", which moves the caret to 7, then adds "5",
            // giving "1234  5".
            foreach (var _tmpFormat in _formats)
            {
                if (int.TryParse(_tmpFormat, out int _tmpInt))
                {
                    if (_newString.Length >= _tmpFormatIndex)
                    {
                        // A separator goes in only before a group that has characters left to fill
                        // it, so the text never ends with a separator.
                        if (_tmpFormatIndex > 0 && _newString.Length > _tmpFormatIndex)
                        {
                            _tmpNewText += Separator;
                            // The caret moves past the separator only when the separator ends at
                            // or before the caret's stripped position plus one separator length.
                            if(_tmpNewText.Length < _selectionStart + Separator.Length)
                            {
                                _selectionStart += Separator.Length;
                                _tmpSeparatorCount--;
                            }
                        }

                        // A last group with fewer characters than its length takes whatever
                        // remains.
                        if (_newString.Length < _tmpInt + _tmpFormatIndex)
                        {
                            _tmpNewText += _newString.Substring(_tmpFormatIndex);
                        }
                        else
                        {
                            _tmpNewText += _newString.Substring(_tmpFormatIndex, _tmpInt);
                        }

                        _tmpFormatIndex += _tmpInt;
                    }
                }
            }

            // Characters beyond the total of all group lengths are appended with no separator.
            if (_tmpFormatIndex < _newString.Length)
            {
                _tmpNewText += _newString.Substring(_tmpFormatIndex);
            }

            Text = _tmpNewText;
            CaretIndex = _selectionStart;

            return;
        }

        public void UpdateSelection()
        {
            // Skips the adjustment while a range is selected, so the selection is left unchanged.
            if (SelectionLength >= 1)
                return;

            int _selectionStart = CaretIndex;
            // A negative value means the caret moved left.
            int _selectionDifference = _selectionStart - _previousCaret;
            int _separatorLength = Separator.Length;
            int _tmpCaretIndex = 0;
            int _formatIndex = 0;

            foreach (var _tmpFormat in _formats)
            {
                if (int.TryParse(_tmpFormat, out int _tmpInt))
                {
                    // The caret is inside this group or at one of its edges, so no change is
                    // needed here.
                    if (_selectionStart >= _tmpCaretIndex && _selectionStart <= _tmpCaretIndex + _tmpInt)
                    {
                        _tmpCaretIndex += _tmpInt + _separatorLength;
                        _formatIndex++;
                        continue;
                    }

                    // The caret sits inside the separator after this group, but not after the last
                    // group.
                    if (_selectionStart > _tmpCaretIndex + _tmpInt && _selectionStart < _tmpCaretIndex + _tmpInt + _separatorLength && _formatIndex < _formats.Count - 1)
                    {
                        // With "1234  5678" and the caret at 5, a move coming from 6 goes back to
                        // 4. A move coming from 4 goes forward to 6, but only if the text extends
                        // that far.
                        if (_selectionDifference < 0)
                        {
                            CaretIndex -= _separatorLength - 1;
                            _previousCaret = CaretIndex;
                        }
                        else if (Text.Length > _selectionStart + _separatorLength - 1)
                        {
                            CaretIndex += _separatorLength - 1;
                            _previousCaret = CaretIndex;
                        }
                    }

                    _tmpCaretIndex += _tmpInt + _separatorLength;
                    _formatIndex++;
                }
            }

            // Saved so the next call can compute the direction of movement.
            _previousCaret = CaretIndex;
        }
    }
}
