/*
 * Code-behind for the uninstall confirmation page. It starts the uninstall and shows its progress
 * page, or opens a support web page.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for UninstallView.xaml
    /// </summary>
    public partial class UninstallView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public UninstallView()
        {
            InitializeComponent();
        }

        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            // The view model's uninstall is started first, and the progress page is shown
            // afterwards.
            ViewModel.Uninstall();
            Bootstrapper.Shell.Navigate<UninstallProgressView>();
        }

        private void Contact_Click(object sender, RoutedEventArgs e)
        {
            // Process.Start hands the URL to the system's default handler, normally a browser.
            Process.Start("https://www.vendor.example/support/");
        }
    }
}
