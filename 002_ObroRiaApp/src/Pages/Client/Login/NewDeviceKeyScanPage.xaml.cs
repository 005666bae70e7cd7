/*
 * Code-behind for a key-scan step shown when logging in on a new device: loading hands control to
 * the view model, and the instructions button opens the view model's HelpLink.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.Login;
using ObroRia.App.Windows;

namespace ObroRia.App.Pages.Client.Login
{
    public partial class NewDeviceKeyScanPage : Page
    {
        private NewDeviceKeyScanViewModel ViewModel => DataContext as NewDeviceKeyScanViewModel;

        public NewDeviceKeyScanPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender,
                                 RoutedEventArgs e)
        {
            ViewModel.Loaded();
        }

        private void InstructionsButton_Click(object sender,
                                              RoutedEventArgs e)
        {
            try
            {
                // Process.Start passes the link to the shell; a Win32Exception, raised when
                // nothing can open it, is swallowed so the page keeps running.
                Process.Start(ViewModel.HelpLink);
            }
            catch (Win32Exception)
            {
                //Unable to open web browser.
            }
        }
    }
}
