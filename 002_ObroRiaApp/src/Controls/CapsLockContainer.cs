/*
 * Tracks whether Caps Lock is on while keyboard focus is inside this content control, so its
 * template can bind to IsCapsLocked. The state is read from System.Console.CapsLock when focus
 * arrives and on each key release, and is reset to false when focus leaves. The static constructor
 * sets the default style key to this type so its theme style applies.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.App.Controls
{
    public sealed class CapsLockContainer : ContentControl
    {
        public static readonly DependencyProperty IsCapsLockedProperty =
            DependencyProperty.Register("IsCapsLocked", typeof(bool), typeof(CapsLockContainer), new PropertyMetadata(false));

        public bool IsCapsLocked
        {
            get => (bool) GetValue(IsCapsLockedProperty);
            set => SetValue(IsCapsLockedProperty, value);
        }

        static CapsLockContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CapsLockContainer), new FrameworkPropertyMetadata(typeof(CapsLockContainer)));
        }

        public CapsLockContainer()
        {
            GotKeyboardFocus += (s, e) =>
            {
                UpdateIsCapsLocked();
            };
            LostKeyboardFocus += (s, e) =>
            {
                IsCapsLocked = false;
            };
            KeyUp += (s, e) =>
            {
                UpdateIsCapsLocked();
            };
        }

        private void UpdateIsCapsLocked()
        {
            IsCapsLocked = IsKeyboardFocusWithin && System.Console.CapsLock;
        }
    }

}
