/*
 * Shows a short-lived widget that loads its view model with a queued query and type, and closes
 * when it loses focus or a HideWidgetMessage arrives. The messenger registration made on load is
 * removed on closing, and IsClosing stops further Close calls once closing has begun.
 */
using System;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.Models.VaultItems;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Widget;

namespace ObroRia.App.Windows
{
	public partial class WidgetWindow : Window
	{
		private WidgetWindowViewModel ViewModel => DataContext as WidgetWindowViewModel;
		private (string query, VaultItemType type) QueuedQuery { get; set; }
		private bool IsClosing { get; set; }
		public bool IsAboveField { get; set; }

		public WidgetWindow()
		{
			InitializeComponent();
		}

		public WidgetWindow((string query, VaultItemType type) query) : this()
		{
			QueuedQuery = query;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ViewModel.OnLoadCommand.Execute(QueuedQuery);
			Messenger.Default.Register<HideWidgetMessage>(this, HandleHideWidgetMessage);
		}

		private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if(IsAboveField)
			{
				// Keeps the bottom edge fixed when the widget sits above a field: with Top 500, a
				// height change from 200 to 260 gives Top 440, and the bottom stays at 700.
				Top = Top - e.NewSize.Height + e.PreviousSize.Height;
			}
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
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

		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			Messenger.Default.Unregister<HideWidgetMessage>(this);
			IsClosing = true;
		}
	}
}
