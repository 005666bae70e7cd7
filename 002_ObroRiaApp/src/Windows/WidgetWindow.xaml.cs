/*
 * Runs a short-lived popup. On load it runs the view model's load command, passes in the query
 * given at construction, and listens for HideWidgetMessage. Losing focus or receiving that message
 * closes it. IsClosing guards both paths, so Close is not called again once closing has begun, and
 * the messenger registration is dropped at that point.
 */
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Widget;
using System;
using System.ComponentModel;
using System.Windows;
using VMs = ObroRia.ViewModels.Widget.WidgetWindowViewModel;

namespace ObroRia.App.Windows
{
    /// <summary>
    /// Interaction logic for WidgetWindow.xaml
    /// </summary>
    public partial class WidgetWindow : Window
    {
        private VMs ViewModel =>
            DataContext as VMs;

        private VaultItemQuery QueuedQuery { get; set; } = null;

        private bool IsClosing { get; set; } = false;
        public bool IsAboveField { get; set; } = false;

        public WidgetWindow()
        {
            InitializeComponent();
        }

        public WidgetWindow(VaultItemQuery query)
            : this()
        {
            QueuedQuery = query;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);
            ViewModel.SetQueryCommand.Execute(QueuedQuery);

            Messenger.Default.Register<HideWidgetMessage>(this,
                HandleHideWidgetMessage);
        }

        private void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadCommand.Execute(null);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // When the window sits above a field it grows upward with its bottom edge fixed. For
            // example, Top 500 with a height going from 200 to 260 gives Top 440, and the bottom
            // stays at 700.
            if(IsAboveField)
            {
                Top = Top - e.NewSize.Height + e.PreviousSize.Height;
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Closing the window itself deactivates it, so this check prevents a second Close.
            if(!IsClosing)
            {
                Close();
            }
        }
        
        private void HandleHideWidgetMessage(HideWidgetMessage m)
        {
            if(!IsClosing)
            {
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Messenger.Default.Unregister<HideWidgetMessage>(this);
            IsClosing = true;
        }
    }
}
