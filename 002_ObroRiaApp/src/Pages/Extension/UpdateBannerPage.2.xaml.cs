/*
 * Code-behind for a banner page that only loads its XAML.
 */
using System.Windows.Controls;

namespace ObroRia.App.Pages.Extension
{
    public partial class UpdateBannerPage : Page
    {
        public UpdateBannerPage()
        {
            InitializeComponent();
        }
    }
}
