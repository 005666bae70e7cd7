/*
 * Collects a report: the notes go to the view model at once, and the details only after the first
 * render. Send runs the view model's send command and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ObroRia.ViewModels.Report;

namespace ObroRia.App.Windows
{
	public partial class ReportWindow : Window
	{
		public ReportWindowViewModel ViewModel => DataContext as ReportWindowViewModel;

		public ReportWindow(string details, string notes)
		{
			InitializeComponent();
			ViewModel.Notes = notes;
			// This fires once the window has first drawn its content, so the window appears before
			// the details are handed over.
			ContentRendered += (s, e) => ViewModel.ContentRendered(details);
		}

		private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.ChangedButton == MouseButton.Left)
			{
				DragMove();
			}
		}

		private void Close_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private void Send_OnClick(object sender, RoutedEventArgs e)
		{
			ViewModel.SendReportCommand.Execute(null);
			Close();
		}
	}
}
