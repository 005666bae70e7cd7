using System.Windows.Controls;
using ObroRia.App.Util;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
	/// <summary>
	/// Interaction logic for NewDeviceLandingPage.xaml
	/// </summary>
	public partial class NewDeviceLandingPage : Page
	{
		/// <summary>
		/// This page has no behaviour of its own beyond loading its XAML.
		/// </summary>
		public NewDeviceLandingPage()
		{
			this.InitializeComponent();
		}
	}
}
