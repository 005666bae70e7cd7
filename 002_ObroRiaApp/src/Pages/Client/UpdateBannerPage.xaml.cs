using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Resources;
using ObroRia.ViewModels.Client;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for UpdateBannerPage.xaml
    /// </summary>
    public partial class UpdateBannerPage
    {
        private UpdateBannerViewModel ViewModel => DataContext as UpdateBannerViewModel;

        /// <summary>
        /// Builds the banner's named elements from the XAML. No other setup happens here.
        /// </summary>
        public UpdateBannerPage()
        {
            InitializeComponent();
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
