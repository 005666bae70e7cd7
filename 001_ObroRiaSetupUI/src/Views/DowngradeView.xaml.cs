/*
 * A page whose only action cancels setup, exiting with UserExit through the MainViewModel taken
 * from its DataContext.
 */
using Microsoft.Deployment.WindowsInstaller;
using ObroRia.Setup.UI.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace ObroRia.Setup.UI.Views
{
    /// <summary>
    /// Interaction logic for DowngradeView.xaml
    /// </summary>
    public partial class DowngradeView : UserControl
    {
        public MainViewModel ViewModel => DataContext as MainViewModel;

        public DowngradeView()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Exit(ActionResult.UserExit);
        }
    }
}
