/*
 * Code-behind for a page whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace ObroRia.App.Pages.Client {
    public partial class UpdateBannerPage : Page {
        public UpdateBannerPage() {
            InitializeComponent();
        }
    }
}
