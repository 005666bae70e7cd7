/*
 * Code-behind for a page whose OK button closes the window hosting it, and does nothing when there
 * is no host window.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Client.Settings.Export;

namespace ObroRia.App.Pages.Client.Export
{
    /// <summary>
    /// Interaction logic for ExportSuccessPage.xaml
    /// </summary>
    public partial class ExportSuccessPage
    {
        /// <summary>
        /// This is null unless DataContext holds an ExportSuccessViewModel.
        /// </summary>
        private ExportSuccessViewModel ViewModel => DataContext as ExportSuccessViewModel;

        public ExportSuccessPage()
        {
            InitializeComponent();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
