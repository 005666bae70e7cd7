/*
 * Hosts the vault item search in a window that hides instead of closing, so one instance and its
 * view model are reused. User closes, deactivation and calls to Close all end in
 * HandleWindowClose, which runs the view model's disappear command and then hides the window.
 */
using System;
using System.ComponentModel;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Windows
{
	public partial class MainWindow : Window
	{
		private string queuedQuery;
		private bool closing;

		private MainWindowViewModel ViewModel => DataContext as MainWindowViewModel;

		public MainWindow()
		{
			InitializeComponent();
		}

		public void SetVaultItemQuery(string query)
		{
			ViewModel.Query = query;
		}

		public string GetVaultItemQuery()
		{
			return ViewModel.Query;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			ViewModel?.OnLoadCommand.Execute(queuedQuery);
			queuedQuery = null;
		}

		public new void Close()
		{
			// Skipped while the closing flag is set, so a deactivation during a cancelled close
			// does not run the disappear command twice.
			if(!closing)
			{
				HandleWindowClose();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			closing = true;
			// Cancelling keeps the window alive so it can be shown again; hiding takes the place
			// of closing.
			e.Cancel = true;
			HandleWindowClose();
		}

		private void HandleWindowClose()
		{
			ViewModel.OnDisappearCommand.Execute(null);
			Hide();
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			Close();
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			ViewModel?.OnAppearCommand.Execute(queuedQuery);
		}

		private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The flag is cleared once the hide has taken effect, so later Close calls and
			// deactivations work again.
			if(closing && Visibility == Visibility.Hidden)
			{
				closing = false;
			}
		}
	}
}
