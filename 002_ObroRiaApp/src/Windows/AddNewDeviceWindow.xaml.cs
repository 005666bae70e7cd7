/*
 * Hosts a borderless window with its own minimize, maximize, restore and close buttons, and keeps
 * the maximize/restore button pair in step with WindowState, whether the state changes through
 * those buttons or by other means that resize the window. Setup is split across window events:
 * SourceInitialized hands the window to WindowSizing, Loaded runs the view model's LoadCommand,
 * and Closed runs its UnloadCommand. Both commands run only when the DataContext is an
 * ObroRiaViewModel.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using ObroRia.App.Pages.Client;
using ObroRia.App.Services;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Windows
{
    public partial class AddNewDeviceWindow : Window
    {
        public AddNewDeviceWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every size change and re-applies the helper for the current state, so the
        /// buttons also follow state changes made outside this class; setting WindowState to the
        /// value it already has changes nothing.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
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

        private void minimize_Click(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        private void maximize_Click(object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        private void restoreDown_Click(object sender, RoutedEventArgs e)
        {
            NormalState();
        }

        private void close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// NormalState and Maximize each leave exactly one of maximizeBtn and restoreBtn visible,
        /// while Minimize leaves them as they were, so the right button shows when the window comes
        /// back.
        /// </summary>
        private void NormalState()
        {
            WindowState = WindowState.Normal;
            maximizeBtn.Visibility = Visibility.Visible;
            restoreBtn.Visibility = Visibility.Collapsed;
        }

        private void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Maximize()
        {
            WindowState = WindowState.Maximized;
            maximizeBtn.Visibility = Visibility.Collapsed;
            restoreBtn.Visibility = Visibility.Visible;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            WindowSizing.WindowInitialized(this);
        }

        /// <summary>
        /// The view model navigates MainFrame to the window's first page once the frame exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.LoadCommand.Execute(null);
        }

        /// <summary>
        /// Closed fires after closing has finished, so UnloadCommand cannot stop it; with no
        /// ObroRiaViewModel as DataContext nothing runs.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.UnloadCommand.Execute(null);
        }
    }
}
