/*
 * A page shown when the primary package is present, offering uninstall or launch through the
 * MainViewModel it inherits from the Shell.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for AlreadyInstalledView.xaml
    /// </summary>
    public partial class AlreadyInstalledView : UserControl
    {
        public MainViewModel ViewModel => DataContext as MainViewModel;

        public AlreadyInstalledView()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Uninstall is started before the Shell switches to the progress page.
        /// </summary>
        private void Uninstall_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Uninstall();
            Bootstrapper.Shell.Navigate<UninstallProgressView>();
        }

        private void Launch_Click(object sender, RoutedEventArgs e)
        {
            // Passes an empty argument, then ends setup with UserExit.
            ViewModel.StartObroRia("");
            ViewModel.Exit(ActionResult.UserExit);
        }
    }
}
