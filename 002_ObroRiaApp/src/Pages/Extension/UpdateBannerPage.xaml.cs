using System.Windows.Controls;

namespace ObroRia.App.Pages.Extension
{
    /// <summary>
    /// Interaction logic for UpdateBannerPage.xaml
    /// </summary>
    public partial class UpdateBannerPage : Page
    {
        /// <summary>
        /// Layout comes from the XAML; there is no code-behind logic.
        /// </summary>
        public UpdateBannerPage()
        {
            this.InitializeComponent();
        }
    }
}
