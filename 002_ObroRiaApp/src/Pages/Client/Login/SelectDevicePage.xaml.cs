/*
 * Code-behind for a device selection page: on load it calls the view model's Loaded, then sets
 * IsCameraAvailable from whether any video input device is found, and its button opens the view
 * model's help URL.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

using ObroRia.ViewModels.Client.Login;

using WPFMediaKit.DirectShow.Controls;

namespace ObroRia.App.Pages.Client.Login
{
    /// <summary>
    /// Interaction logic for SelectDevicePage.xaml
    /// </summary>
    public partial class SelectDevicePage : Page
    {
        private SelectDeviceViewModel ViewModel => DataContext as SelectDeviceViewModel;

        public SelectDevicePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Loaded();
            ViewModel.IsCameraAvailable = MultimediaUtil.VideoInputDevices.Length > 0;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A Win32Exception from opening the URL is caught and ignored, so the page stays
                // usable.
                Process.Start(ViewModel.HelpUrl);
            }
            catch (Win32Exception)
            {
            }
        }
    }
}
