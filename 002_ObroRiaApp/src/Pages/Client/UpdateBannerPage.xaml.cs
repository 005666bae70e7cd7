using System.Windows;
using System.Windows.Controls;
using ObroRia.App.Resources;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for UpdateBannerPage.xaml
    /// </summary>
    public partial class UpdateBannerPage
    {
        /// <summary>
        /// Builds the banner's named elements from the XAML. No other setup happens here.
        /// </summary>
        public UpdateBannerPage()
        {
            InitializeComponent();
        }
    }
}
