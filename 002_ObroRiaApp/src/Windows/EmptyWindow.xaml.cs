/*
 * Provides a bare borderless window whose ContentFrame shows whatever Page SetContent is given,
 * with its own title-bar dragging and its own minimize, maximize, restore and close buttons. The
 * maximize/restore pair follows WindowState through Window_SizeChanged. The border colour switches
 * between two fixed colours as the window gains and loses activation. Its handlers and helpers are
 * protected, so derived windows can reuse them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using ObroRia.App.Services;

namespace ObroRia.App.Windows
{
    public partial class EmptyWindow : Window
    {
        #region Properties

        /// <summary>
        /// Background colour to set window border to when window is focused
        /// </summary>
        protected const string ActiveBorderColour = "#50bbff";

        /// <summary>
        /// Background colour to set window border to when window is not focused
        /// </summary>
        protected const string InactiveBorderColour = "#d3d3d3";

        #endregion

        public EmptyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Replaces whatever ContentFrame held before with the given page.
        /// </summary>
        public void SetContent(Page page)
        {
            ContentFrame.Content = page;
        }

        protected void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Button events report the logical button, so the primary button is Left even when
            // the user has swapped mouse buttons.
            if (e.ChangedButton == MouseButton.Left)
            {
                // DragMove only works while the left button is held down and returns when it is
                // released, so presses of other buttons are ignored.
                DragMove();
            }
        }

        /// <summary>
        /// Re-applies the helper for the current state on each size change, which keeps the buttons
        /// right when the state changes by means other than these buttons.
        /// </summary>
        protected void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    NormalState();
                    break;
                case WindowState.Minimized:
                    Minimize();
                    break;
                case WindowState.Maximized:
                    Maximize();
                    break;
            }
        }

        protected void Minimize_Click(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        protected void Maximize_Click(object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        protected void RestoreDown_Click(object sender, RoutedEventArgs e)
        {
            NormalState();
        }

        protected void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected void NormalState()
        {
            WindowState = WindowState.Normal;
            maximizeBtn.Visibility = Visibility.Visible;
            restoreBtn.Visibility = Visibility.Collapsed;
        }

        protected void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// After NormalState or Maximize exactly one of maximizeBtn and restoreBtn is visible;
        /// Minimize leaves them as they were, so the right button shows when the window comes back.
        /// </summary>
        protected void Maximize()
        {
            WindowState = WindowState.Maximized;
            maximizeBtn.Visibility = Visibility.Collapsed;
            restoreBtn.Visibility = Visibility.Visible;
        }

        protected void Window_SourceInitialized(object sender, EventArgs e)
        {
            WindowSizing.WindowInitialized(this);
        }

        protected void Window_Activated(object sender, EventArgs e)
        {
            // The hex string is parsed into a new SolidColorBrush on every activation;
            // BrushConverter returns a SolidColorBrush for a colour string, so the cast holds.
            WindowBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(ActiveBorderColour);
        }

        protected void Window_Deactivated(object sender, EventArgs e)
        {
            WindowBorder.BorderBrush = (SolidColorBrush)new BrushConverter().ConvertFrom(InactiveBorderColour);
        }
    }
}
