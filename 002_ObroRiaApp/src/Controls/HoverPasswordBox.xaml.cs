/*
 * Holds one password in two editors, a masked PasswordBox and a plain TextBox, and shows exactly
 * one of them according to RevealPassword. Anything written to the TextBox is copied straight into
 * the PasswordBox, so PasswordBox.Password is the one stored value and the only source of the
 * public PasswordChanged event. Internal writes that would otherwise look like edits set a
 * one-shot suppression flag, and the next PasswordBox change consumes that flag instead of being
 * reported. Both buttons only refocus the visible editor and re-raise bubbling routed events,
 * which leaves the actual reveal or regenerate action to the host.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObroRia.Common;

namespace ObroRia.App.Controls
{
    /// <summary>
    /// Control for password entry that has a hover label for password hint
    /// and the ability to reveal the password text
    /// </summary>
    public partial class HoverPasswordBox
    {

        #region PasswordChanged Event

        /// <summary>
        /// A one-shot flag, set just before a programmatic write that changes the password. The
        /// next PasswordBox change notification clears it instead of raising PasswordChanged.
        /// </summary>
        private bool _suppressPasswordChangeEvent = false;

        #endregion

        #region Reveal Password Logic

        public static readonly DependencyProperty RevealPasswordProperty =
            DependencyProperty.Register("RevealPassword", typeof(bool), typeof(HoverPasswordBox), 
                                        new PropertyMetadata(false, OnRevealPasswordChanged));

        /// <summary>
        /// Copies the masked value into the TextBox before switching modes. The flag is set only
        /// when the text really differs, because only then does the TextBox raise TextChanged and
        /// push the value back into the PasswordBox.
        /// </summary>
        public void ShowPlaintextPassword()
        {
            if (TextBox.Text?.Equals(PasswordBox.Password) != true)
            {
                _suppressPasswordChangeEvent = true;
            }
            TextBox.Text = PasswordBox.Password;
            RevealPassword = true;
        }

        /// <summary>
        /// Clearing the TextBox mirrors an empty string into the PasswordBox, so the password is
        /// first saved in pw and written back afterwards; each write sets the flag only if it
        /// changes something. Example: with "abc" shown in plain text, the clear sets PasswordBox
        /// to "", the second check sees that "abc" differs from "", and the restore puts "abc"
        /// back.
        /// </summary>
        public void HidePassword()
        {
            var pw = PasswordBox.Password;
            if (!"".Equals(TextBox.Text))
            {
                _suppressPasswordChangeEvent = true;
            }
            TextBox.Text = "";
            if (pw?.Equals(PasswordBox.Password) != true)
            {
                _suppressPasswordChangeEvent = true;
            }
            PasswordBox.Password = pw;
            RevealPassword = false;
        }

        /// <summary>
        /// True only when both editors are empty. Because the TextBox is mirrored into the
        /// PasswordBox, a non-empty TextBox normally means a non-empty password as well.
        /// </summary>
        public bool IsEmpty {
            get { return string.IsNullOrEmpty(PasswordBox.Password) && string.IsNullOrEmpty(TextBox.Text); }
        }

        /// <summary>
        /// No suppression flag is set here, so any resulting PasswordBox change is reported through
        /// PasswordChanged like a user edit.
        /// </summary>
        public void Clear()
        {
            TextBox.Clear();
            PasswordBox.Clear();
        }

        /// <summary>
        /// Empties both editors first, then writes the value into whichever editor is in use; in
        /// revealed mode, the TextBox write reaches the PasswordBox through the mirror handler.
        /// With forceHide left true the control ends in masked mode. A null password leaves both
        /// editors empty.
        /// </summary>
        public void SetPassword(string password, bool forceHide = true)
        {
            TextBox.Clear();
            PasswordBox.Clear();
            if (password != null) { 
                if (RevealPassword) {
                    TextBox.Text = password;
                }
                else {
                    PasswordBox.Password = password;
                }
            }
            if (forceHide) {
                HidePassword();
            }
        }

        /// <summary>
        /// Follows the same steps as the string overload, taking the characters from
        /// DisposableString.GetChars. The temporary character array is zeroed with Array.Clear once
        /// the string has been built from it.
        /// </summary>
        public void SetPassword(DisposableString s, bool forceHide = true)
        {
            TextBox.Clear();
            PasswordBox.Clear();
            if (s != null)
            {
                var t = s.GetChars();
                if (RevealPassword)
                {
                    TextBox.Text = new string(t);
                }
                else
                {
                    PasswordBox.Password = new string(t);
                }
                Array.Clear(t, 0, t.Length);
            }
            if (forceHide)
            {
                HidePassword();
            }
        }

        public event EventHandler PasswordVisibilityChangeEvent;

        /// <summary>
        /// The setter raises PasswordVisibilityChangeEvent on every assignment, even when the value
        /// does not change. Bindings and styles call SetValue directly and bypass this wrapper, so
        /// only code that assigns the property raises the event.
        /// </summary>
        public bool RevealPassword
        {
            
            get { return (bool) GetValue(RevealPasswordProperty); }
            set {
                SetValue(RevealPasswordProperty, value);
                var handler = PasswordVisibilityChangeEvent;
                handler?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the inactive editor's layout space. Refocusing after the
        /// swap moves keyboard focus to the editor that has just become visible.
        /// </summary>
        private static void OnRevealPasswordChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var w = obj as HoverPasswordBox;

            if (w != null)
            {
                bool b = (bool) args.NewValue;
                w.TextBox.Visibility = b ? Visibility.Visible : Visibility.Hidden;
                w.PasswordBox.Visibility = !b ? Visibility.Visible : Visibility.Hidden;
                w.RefocusBox();
            }

            
        }

        #endregion

        #region Password Container Logic

        public event EventHandler<RoutedEventArgs> PasswordChanged;

        #region Password Placeholder

        public static readonly DependencyProperty PasswordPlaceholderProperty =
            DependencyProperty.Register("PasswordPlaceholder", typeof (string), typeof (HoverPasswordBox),
                                        new PropertyMetadata(string.Empty, OnPasswordPlaceholderChanged));

        public string PasswordPlaceholder
        {
            get { return (string) GetValue(PasswordPlaceholderProperty); }
            set { SetValue(PasswordPlaceholderProperty, value); }
        }

        /// <summary>
        /// Forces masked mode and writes the placeholder text into the PasswordBox itself. No
        /// suppression flag is set, so a changed value can surface as PasswordChanged.
        /// </summary>
        private static void OnPasswordPlaceholderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var w = obj as HoverPasswordBox;

            if (w != null)
            {
                w.RevealPassword = false;
                w.PasswordBox.Password = (string)args.NewValue;
            }
        }

        #endregion

        #region static reveal button properties

        public static readonly DependencyProperty Button1ContentProperty =
            DependencyProperty.Register("Button1Content", typeof(object), typeof(HoverPasswordBox));

        public object Button1Content
        {
            get { return GetValue(Button1ContentProperty); }
            set { SetValue(Button1ContentProperty, value); }
        }

        public static readonly DependencyProperty Button1IconProperty =
            DependencyProperty.Register("Button1Icon", typeof(Style), typeof(HoverPasswordBox));

        public Style Button1Icon
        {
            get { return (Style)GetValue(Button1IconProperty); }
            set { SetValue(Button1IconProperty, value); }
        }
        #endregion

        #region static reveal button events

        public static readonly RoutedEvent Button1ClickEvent =
            EventManager.RegisterRoutedEvent("Button1Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverPasswordBox));

        public event RoutedEventHandler Button1Click
        {
            add { AddHandler(Button1ClickEvent, value); }
            remove { RemoveHandler(Button1ClickEvent, value); }
        }

        /// <summary>
        /// Refocuses the visible editor before re-raising the event, so the click does not leave
        /// keyboard focus on the button.
        /// </summary>
        private void Button1ClickHandler(object sender, RoutedEventArgs e)
        {
            RefocusBox();
            RaiseEvent(new RoutedEventArgs(Button1ClickEvent));
        }
        #endregion

        #region regenerate button public properties

        public static readonly DependencyProperty Button2ContentProperty =
            DependencyProperty.Register("Button2Content", typeof(object), typeof(HoverPasswordBox));

        public object Button2Content
        {
            get { return GetValue(Button2ContentProperty); }
            set { SetValue(Button2ContentProperty, value); }
        }

        public static readonly DependencyProperty Button2IconProperty =
            DependencyProperty.Register("Button2Icon", typeof(Style), typeof(HoverPasswordBox));

        public Style Button2Icon
        {
            get { return (Style)GetValue(Button2IconProperty); }
            set { SetValue(Button2IconProperty, value); }
        }

        #endregion

        #region regenerate button events

        
        public static readonly RoutedEvent Button2ClickEvent =
            EventManager.RegisterRoutedEvent("Button2Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(HoverPasswordBox));

        public event RoutedEventHandler Button2Click
        {
            add { AddHandler(Button2ClickEvent, value); }
            remove { RemoveHandler(Button2ClickEvent, value); }
        }

        /// <summary>
        /// Works the same way as Button1ClickHandler, for the second button.
        /// </summary>
        private void Button2ClickHandler(object sender, RoutedEventArgs e)
        {
            RefocusBox();
            RaiseEvent(new RoutedEventArgs(Button2ClickEvent));
        }
        #endregion

        #region focus handler events

        /// <summary>
        /// Chooses by PasswordBox visibility. OnRevealPasswordChanged updates visibility before it
        /// calls this method, so the check reflects the new mode.
        /// </summary>
        private void RefocusBox()
        {
            if (PasswordBox.Visibility == Visibility.Visible)
            {
                PasswordBox.Focus();
            }
            else
            {
                TextBox.Focus();
            }
        }

        /// <summary>
        /// Drives the Focused and Unfocused visual states on Container, so the surrounding frame
        /// shows whether the password editor has focus.
        /// </summary>
        private void PasswordBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToElementState(Container, "Focused", true);
        }

        private void PasswordBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            VisualStateManager.GoToElementState(Container, "Unfocused", true);
        }
        #endregion

        #region Change Handlers

        /// <summary>
        /// A suppressed notification is consumed without raising PasswordChanged. The flag is
        /// cleared here, so one suppression covers only the next change.
        /// </summary>
        private void PasswordBox_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (!_suppressPasswordChangeEvent) { 
                PasswordChanged?.Invoke(this, new RoutedEventArgs());
            }
            else
            {
                _suppressPasswordChangeEvent = false;
            }
        }

        /// <summary>
        /// Keeps the PasswordBox as the one stored value while the plain-text editor is in use.
        /// Every TextBox change, whether typed or set by code, passes through here.
        /// </summary>
        private void TextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            PasswordBox.Password = TextBox.Text;
        }
        #endregion
        #endregion

        public HoverPasswordBox()
        {
            InitializeComponent();
        }
    }
}
