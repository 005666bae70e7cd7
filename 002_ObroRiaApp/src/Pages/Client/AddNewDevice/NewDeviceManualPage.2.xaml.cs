/*
 * Code-behind for the manual new-device page. Its only logic opens the view model's help link with
 * Process.Start.
 */
using System.Diagnostics;
using System.Windows.Controls;
using ObroRia.App.Util;
using ObroRia.ViewModels.Client.AddNewDevice;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
	/// <summary>
	/// Interaction logic for NewDeviceManualPage.xaml
	/// </summary>
	public partial class NewDeviceManualPage : Page
	{
		private AddNewDeviceManualViewModel ViewModel => DataContext as AddNewDeviceManualViewModel;

		public NewDeviceManualPage()
		{
			this.InitializeComponent();
		}

		private void InstructionsButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// A Win32Exception from the launch is ignored, so a failed attempt to open the
				// link does nothing visible.
				Process.Start(this.ViewModel.HelpLink);
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}
	}
}
