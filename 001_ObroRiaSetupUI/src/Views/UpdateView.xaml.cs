/*
 * Code-behind for the update offer page. It either exits the setup with a user-exit result or
 * starts the update and shows its progress page.
 */
using Microsoft.Deployment.WindowsInstaller;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        public ViewModels.MainViewModel ViewModel { get { return DataContext as ViewModels.MainViewModel; } }

        public UpdateView()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Declining the update ends the setup with ActionResult.UserExit.
            ViewModel.Exit(ActionResult.UserExit);
        }

        private void Upgrade_Click(object sender, RoutedEventArgs e)
        {
            // The update is started before the progress page is shown.
            ViewModel.Update();
            Bootstrapper.Shell.Navigate<UpdateProgressView>();
        }
    }
}
