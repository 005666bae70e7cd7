/*
 * Shows a code one character per grid column and, when a non-empty code is replaced, rolls every
 * character into place. Each column holds two TextBlocks: the current one at rest and a next one
 * parked 18 units above, where ClipToBounds hides it. An update puts the new character in the next
 * block and slides both blocks down by 18. When the slide completes, the current block takes the
 * character and both blocks return to their rest positions. Columns are added as needed and never
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ObroRia.App.Controls
{

    class OTPCodeDisplay : Grid
    {
        private List<TextBlock> CurrentDigits;
        private List<TextBlock> NextDigits;

        private static readonly FrameworkPropertyMetadata otpCodeMetadata = new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, OnOTPCodeUpdated);

        public static readonly DependencyProperty OTPCodeProperty = DependencyProperty.Register("OTPCode", typeof(string), typeof(OTPCodeDisplay), otpCodeMetadata);

        public string OTPCode
        {
            get => (string) GetValue(OTPCodeProperty);
            set => SetValue(OTPCodeProperty, value);
        }

        public OTPCodeDisplay()
        {
            ShowGridLines = false;

            RowDefinition rowDefinition = new RowDefinition();
            RowDefinitions.Add(rowDefinition);

            CurrentDigits = new List<TextBlock>();
            NextDigits = new List<TextBlock>();

            ClipToBounds = true;
        }

        private static void OnOTPCodeUpdated(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            OTPCodeDisplay otpCodeDisplay = obj as OTPCodeDisplay;
            string newValue = (string) args.NewValue;

            if (newValue == (string) args.OldValue)
                return;

            // A null code is shown as empty. Animation runs only when a non-empty code is
            // replaced, so the first code appears without a roll.
            otpCodeDisplay.OnOTPCodeUpdated(newValue ?? "", !string.IsNullOrEmpty((string) args.OldValue));
        }

        private void OnOTPCodeUpdated(string newOTPCode, bool shouldAnimate)
        {
            for (int i = 0; i < newOTPCode.Length; i++)
            {
                if (i >= CurrentDigits.Count)
                    AddDigit();

                // A per-iteration copy for the Completed handler; the for-loop variable is shared
                // by all closures and would hold the final count when they run.
                int currentIndex = i;
                string currentCharacter = newOTPCode[i].ToString();

                if (shouldAnimate)
                {
                    NextDigits[i].Text = currentCharacter;

                    Duration duration = new Duration(new TimeSpan(0, 0, 0, 0, 350));
                    // Each column starts 60 ms after the one to its left, after a 200 ms delay:
                    // the sixth digit (i = 5) begins at 500 ms and finishes at 850 ms.
                    TimeSpan timeSpan = new TimeSpan(0, 0, 0, 0, 200 + (i * 60));

                    DoubleAnimation currentAnimation = new DoubleAnimation(18, duration);
                    DoubleAnimation nextAnimation = new DoubleAnimation(0, duration);

                    currentAnimation.BeginTime = timeSpan;
                    nextAnimation.BeginTime = timeSpan;

                    nextAnimation.Completed += delegate (object sender, EventArgs eventArgs)
                    {
                        // Runs when the slide finishes: the current block takes the character, and
                        // both transforms are reset so the next block is parked above again for
                        // the next update.
                        CurrentDigits[currentIndex].Text = currentCharacter;

                        CurrentDigits[currentIndex].RenderTransform = new TranslateTransform(0, 0);
                        NextDigits[currentIndex].RenderTransform = new TranslateTransform(0, -18);
                    };

                    // Fresh transforms put both blocks at their starting positions, even if an
                    // earlier roll was cut off partway.
                    CurrentDigits[i].RenderTransform = new TranslateTransform(0, 0);
                    NextDigits[i].RenderTransform = new TranslateTransform(0, -18);

                    CurrentDigits[i].RenderTransform.BeginAnimation(TranslateTransform.YProperty, currentAnimation);
                    NextDigits[i].RenderTransform.BeginAnimation(TranslateTransform.YProperty, nextAnimation);
                }
                else
                {
                    CurrentDigits[i].Text = currentCharacter;
                }
            }

            // Digits beyond the new code's length are cleared, and any roll still running on them
            // is stopped so it cannot bring an old character back.
            for (int i = newOTPCode.Length; i < CurrentDigits.Count; i++)
            {
                (CurrentDigits[i].RenderTransform as TranslateTransform)?.BeginAnimation(TranslateTransform.YProperty, null);
                (NextDigits[i].RenderTransform as TranslateTransform)?.BeginAnimation(TranslateTransform.YProperty, null);

                CurrentDigits[i].RenderTransform = new TranslateTransform(0, 0);
                NextDigits[i].RenderTransform = new TranslateTransform(0, -18);

                CurrentDigits[i].Text = "";
                NextDigits[i].Text = "";
            }
        }

        private void AddDigit()
        {
            // The column has to exist before the blocks are created, because
            // CreateNewOTPDigitTextBlock places each block in the last column.
            ColumnDefinition columnDefinition = new ColumnDefinition();
            columnDefinition.Width = GridLength.Auto;
            ColumnDefinitions.Add(columnDefinition);

            TextBlock currentTextBlock = CreateNewOTPDigitTextBlock();
            CurrentDigits.Add(currentTextBlock);

            TextBlock nextTextBlock = CreateNewOTPDigitTextBlock();
            // RenderTransformOrigin defaults to (0, 0), so this parks the next block 18 units
            // above its column.
            nextTextBlock.RenderTransform = new TranslateTransform(currentTextBlock.RenderTransformOrigin.X, currentTextBlock.RenderTransformOrigin.Y - 18);
            NextDigits.Add(nextTextBlock);
        }

        private TextBlock CreateNewOTPDigitTextBlock()
        {
            TextBlock textBlock = new TextBlock();

            textBlock.FontSize = 14;
            textBlock.FontFamily = new FontFamily("InconsolataBold");
            textBlock.FontWeight = FontWeights.Medium;
            textBlock.Width = 9;
            textBlock.VerticalAlignment = VerticalAlignment.Center;

            Grid.SetColumn(textBlock, ColumnDefinitions.Count - 1);

            Children.Add(textBlock);

            return textBlock;
        }
    }
}
