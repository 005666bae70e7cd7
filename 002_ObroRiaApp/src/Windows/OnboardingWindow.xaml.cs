/*
 * Runs the onboarding window, passing its lifetime to the view model: Loaded runs LoadCommand and
 * Closed runs UnloadCommand. Nothing runs if DataContext is not an ObroRiaViewModel. Minimize and
 * close buttons set WindowState or close the window, and a size change re-applies the current
 * state. A feedback command sends a ReportLogMessage to any listeners.
 */
using ObroRia.ViewModels;
using ObroRia.ViewModels.Messages;
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;

namespace ObroRia.App.Windows
{
    public partial class OnboardingWindow
    {
        public OnboardingWindow()
        {
            this.InitializeComponent();
        }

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

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            Services.WindowSizing.WindowInitialized(this);
        }

        /// <summary>
        /// The view model navigates MainFrame to the window's first page once the frame exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.LoadCommand.Execute(null);
        }

        /// <summary>
        /// UnloadCommand runs on Closed rather than on Unloaded, so it pairs with the LoadCommand
        /// that runs on Loaded.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            (DataContext as ObroRiaViewModel)?.UnloadCommand.Execute(null);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            Minimize();
        }

        private void NormalState()
        {
            WindowState = WindowState.Normal;
        }

        private void Minimize()
        {
            WindowState = WindowState.Minimized;
        }

        private void Maximize()
        {
        }

        /// <summary>
        /// Messenger.Default delivers the message to every recipient registered for
        /// ReportLogMessage; this window holds no reference to them.
        /// </summary>
        private void SendFeedbackCommand_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Messenger.Default.Send(new ReportLogMessage());
        }
    }
}
