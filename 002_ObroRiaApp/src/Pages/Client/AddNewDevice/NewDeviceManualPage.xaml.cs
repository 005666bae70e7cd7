using System.Diagnostics;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.AddNewDevice;

namespace ObroRia.App.Pages.Client.AddNewDevice
{
    public partial class NewDeviceManualPage : Page
    {
        private AddNewDeviceManualViewModel ViewModel => DataContext as AddNewDeviceManualViewModel;

        public NewDeviceManualPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model reads the account and key when the page is shown.
        /// </summary>
        private void Page_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ViewModel.OnLoadCommand.Execute(null);
        }

        /// <summary>
        /// The Instructions button opens the help link. Launch failures are ignored.
        /// </summary>
        private void InstructionsButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Process.Start(ViewModel.HelpLink);
            }
            catch (System.ComponentModel.Win32Exception)
            {
            }
        }
    }
}
