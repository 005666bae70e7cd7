/*
 * A prompt window that hosts one UserControl page over a fresh PromptViewModel, whose buttons and
 * message the caller fills in after Navigate; the user can drag it by its title bar.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Services;
using ObroRia.Setup.UI.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ObroRia.Setup.UI
{
    /// <summary>
    /// Interaction logic for Prompt.xaml
    /// </summary>
    public partial class Prompt : Window
    {
        /// <summary>
        /// Null if DataContext has been replaced by something other than a PromptViewModel.
        /// </summary>
        public PromptViewModel ViewModel => DataContext as PromptViewModel;

        public Prompt()
        {
            InitializeComponent();
            Dispatcher.UnhandledException += Dispatcher_UnhandledException;

            DataContext = new PromptViewModel();
        }

        /// <summary>
        /// Only the message is logged; Handled is not set, so the exception stays unhandled.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            System.Diagnostics.Debugger.Launch();
            Logger.Log(e.Exception.Message);
        }


        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        public void Navigate<T>()
            where T : UserControl, new()
        {
            page.Content = new T();
        }
    }
}
