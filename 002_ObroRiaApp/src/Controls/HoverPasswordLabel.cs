using System;
using System.Windows;
using ObroRia.Common;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// A HoverLabel for a secret: it shows a mask until a caller reveals the plain text. Button 1
    /// is the reveal button, button 2 the copy button.
    /// </summary>
    public class HoverPasswordLabel : HoverLabel
    {
        private const string Mask = "••••••••";

        public static readonly DependencyProperty RevealPasswordProperty =
            DependencyProperty.Register("RevealPassword", typeof(bool), typeof(HoverPasswordLabel),
                                        new PropertyMetadata(false, OnRevealPasswordChanged));

        public HoverPasswordLabel()
        {
            HoverLabelContent.Text = Mask;
        }

        /// <summary>
        /// Raised whenever the label switches between the mask and the plain text.
        /// </summary>
        public event EventHandler PasswordVisibilityChangeEvent;

        public bool RevealPassword
        {
            get { return (bool)GetValue(RevealPasswordProperty); }
            private set { SetValue(RevealPasswordProperty, value); }
        }

        public void ShowPlaintextPassword(string password)
        {
            HoverLabelContent.Text = password ?? string.Empty;
            RevealPassword = true;
        }

        /// <summary>
        /// The characters are copied into the label; the caller still disposes the string.
        /// </summary>
        public void ShowPlaintextPassword(DisposableString password)
        {
            if (password == null)
            {
                ShowPlaintextPassword((string)null);
                return;
            }

            var chars = password.GetChars();
            ShowPlaintextPassword(new string(chars));
            Array.Clear(chars, 0, chars.Length);
        }

        public void HidePassword()
        {
            HoverLabelContent.Text = Mask;
            RevealPassword = false;
        }

        private static void OnRevealPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is HoverPasswordLabel label)
            {
                label.PasswordVisibilityChangeEvent?.Invoke(label, EventArgs.Empty);
            }
        }
    }
}
