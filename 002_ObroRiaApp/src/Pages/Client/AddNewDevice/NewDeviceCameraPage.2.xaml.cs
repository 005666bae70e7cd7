/*
 * Code-behind that draws the view model's new-device key JSON as a QR code. The constructor
 * subscribes to property changes, and each change of NewDeviceKeyJson redraws the code as vector
 * geometry in QRCodePath. The instructions button opens the view model's help link.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Interop;
using GalaSoft.MvvmLight;
using ObroRia.App.Util;
using ObroRia.App.Win32Helpers;
using ObroRia.ViewModels.Client.AddNewDevice;
using ZXing;
using ZXing.Common;
using ZXing.Presentation;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
	/// <summary>
	/// Interaction logic for NewDeviceCameraPage.xaml
	/// </summary>
	public partial class NewDeviceCameraPage : Page
	{
		private AddNewDeviceCameraViewModel ViewModel => DataContext as AddNewDeviceCameraViewModel;

		public NewDeviceCameraPage()
		{
			this.InitializeComponent();
			// The view model must already be the DataContext once InitializeComponent returns, or
			// ViewModel is null here.
			this.ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		}

		/// <summary>
		/// When the new device key changes, update the QR code
		/// </summary>
		private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(AddNewDeviceCameraViewModel.NewDeviceKeyJson))
			{
				UpdateQRCode(ViewModel.NewDeviceKeyJson);
			}
		}

		private void UpdateQRCode(string text)
		{
			// The code is sized to QRCodePath's Height and Width, truncated to whole numbers. A
			// margin of 0 lets it fill the path without a border.
			BarcodeWriterGeometry writer = new BarcodeWriterGeometry
			{
				Format = ZXing.BarcodeFormat.QR_CODE,
				Options = new EncodingOptions
				{
					Height = (int)QRCodePath.Height,
					Width = (int)QRCodePath.Width,
					Margin = 0
				}
			};

			QRCodePath.Data = writer.Write(text);
		}

		private void InstructionsButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				// If the link cannot be launched, the Win32Exception is swallowed and the click
				// does nothing.
				Process.Start(this.ViewModel.HelpLink);
			}
			catch (System.ComponentModel.Win32Exception)
			{
			}
		}
	}
}
