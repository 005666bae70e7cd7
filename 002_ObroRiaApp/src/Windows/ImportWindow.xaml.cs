/*
 * Holds the code-behind for an import window with its own title bar, caption buttons and border.
 * The constructor passes the skip-message flag to the view model from DataContext and hooks Loaded
 * so the view model shows its splash page. Caption-button clicks and system size changes both go
 * through NormalState, Minimize and Maximize, which set WindowState and keep the maximize and
 * restore buttons in step. Activation changes recolour the border.
 */
using ObroRia.ViewModels.Client.Settings.Import;
using System.Windows;
using System.Windows.Input;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for ImportWindow.xaml
    /// </summary>
    public partial class ImportWindow
    {
        /// <summary>
        /// Re-read from DataContext on each use and null when DataContext is not a
        /// SettingsImportWindowViewModel, so every caller depends on that view model being set.
        /// </summary>
        private SettingsImportWindowViewModel ViewModel => DataContext as SettingsImportWindowViewModel;

        public ImportWindow(bool showSkipMessage)
        {
            this.InitializeComponent();
            // Placed after InitializeComponent, which is where the markup for this window is
            // applied.
            ViewModel.ShowSkipMessage = showSkipMessage;
            Loaded += NavigateToSplash;
            // Detaching on Unloaded means a later Loaded for this window no longer asks for the
            // splash page.
            Unloaded += (s, e) => Loaded -= NavigateToSplash;
        }

        private void NavigateToSplash(object sender, RoutedEventArgs e)
        {
            ViewModel.NavigateToSplash();
        }

        protected void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the primary button starts a drag; the system already maps a swapped primary
            // button to Left.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        /// <summary>
        /// Re-applies the current state so the caption buttons also match when the state changes
        /// through the system, such as a title-bar double-click, and not through this window's
        /// buttons.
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

        /// <summary>
        /// NormalState shows maximize and hides restore, and Maximize does the reverse, so exactly
        /// one of the two buttons is visible.
        /// </summary>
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

        protected void Maximize()
        {
            WindowState = WindowState.Maximized;
            maximizeBtn.Visibility = Visibility.Collapsed;
            restoreBtn.Visibility = Visibility.Visible;
        }

        protected void Window_SourceInitialized(object sender, System.EventArgs e)
        {
            // SourceInitialized is raised once the window's native handle exists, so WindowSizing
            // receives a window that already has one.
            Services.WindowSizing.WindowInitialized(this);
        }

        /// <summary>
        /// Both strings are hex colours that BrushConverter parses in the activation handlers.
        /// </summary>
        protected const string ActiveBorderColour = "#50bbff";
        protected const string InactiveBorderColour = "#d3d3d3";

        protected void Window_Activated(object sender, System.EventArgs e)
        {
            // A new brush is built from the string on each activation.
            WindowBorder.BorderBrush =
                (System.Windows.Media.SolidColorBrush)
                new System.Windows.Media.BrushConverter().ConvertFrom(ActiveBorderColour);
        }

        protected void Window_Deactivated(object sender, System.EventArgs e)
        {
            WindowBorder.BorderBrush =
                (System.Windows.Media.SolidColorBrush)
                new System.Windows.Media.BrushConverter().ConvertFrom(InactiveBorderColour);
        }
    }
}
