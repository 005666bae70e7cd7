/*
 * The first install page: Next moves the current Shell to the location page, and Cancel ends setup
 * with UserExit.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.Services;
using ObroRia.Setup.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for InstallAgreeView.xaml
    /// </summary>
    public partial class InstallAgreeView : UserControl
    {
        public MainViewModel ViewModel => DataContext as MainViewModel;

        public InstallAgreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Navigates Bootstrapper.Shell, the most recently created window, rather than a window
        /// found from this control.
        /// </summary>
        private void Next_Click(object sender, RoutedEventArgs e)
        {
            Bootstrapper.Shell.Navigate<InstallLocationView>();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Exit(ActionResult.UserExit);
        }
    }
}
