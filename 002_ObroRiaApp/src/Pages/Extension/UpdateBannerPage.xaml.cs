using System.Windows;
using System.Windows.Controls;
using ObroRia.ViewModels.Extension;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    /// Interaction logic for UpdateBannerPage.xaml
    /// </summary>
    public partial class UpdateBannerPage : Page
    {
        private UpdateBannerViewModel ViewModel => DataContext as UpdateBannerViewModel;

        /// <summary>
        /// Layout comes from the XAML.
        /// </summary>
        public UpdateBannerPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Loading subscribes the banner to the update status; unloading ends that.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.LoadCommand.Execute(null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            ViewModel.UnloadCommand.Execute(null);
        }
    }
}
