/*
 * Draws a QR code for adding a new device and redraws it as vector geometry each time the view
 * model's NewDeviceKeyJson changes. The view model comes from DataContext in the constructor,
 * right after InitializeComponent. That means the context must already be an
 * AddNewDeviceCameraViewModel at that point, or the subscription throws. Loading the page runs
 * OnLoadCommand. The Instructions button launches the view model's HelpLink.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.AddNewDevice;
using ZXing;
using ZXing.Common;
using ZXing.Presentation;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
    public partial class NewDeviceCameraPage : Page
    {
        private AddNewDeviceCameraViewModel ViewModel => DataContext as AddNewDeviceCameraViewModel;

        public NewDeviceCameraPage()
        {
            InitializeComponent();
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        }


        void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AddNewDeviceCameraViewModel.NewDeviceKeyJson))
            {
                UpdateQRCode(ViewModel.NewDeviceKeyJson);
            }
        }

        private void UpdateQRCode(string text)
        {
            // The code is sized from QRCodePath's Height and Width, truncated to int, so a path
            // 200.7 wide encodes at width 200. A zero margin lets the code fill the path.
            var writer = new BarcodeWriterGeometry()
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Height = (int)QRCodePath.Height,
                    Width = (int)QRCodePath.Width,
                    Margin = 0
                }
            };
            // The writer returns a Geometry, which replaces the path's previous drawing.
            QRCodePath.Data = writer.Write(text);
        }

        /// <summary>
        /// The view model reads the account and key when the page is shown.
        /// </summary>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnLoadCommand.Execute(null);
        }

        /// <summary>
        /// The Instructions button opens the help link. A failed browser launch is silently
        /// ignored.
        /// </summary>
        private void InstructionsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {   
                // Only Win32Exception is swallowed. Any other exception from Process.Start still
                // reaches the caller.
                Process.Start(ViewModel.HelpLink);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }
    }
}
