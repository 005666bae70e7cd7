/*
 * Code-behind for a page with no logic beyond loading its XAML.
 */
using System.Windows.Controls;

namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    public partial class PartialItemDetailPage : Page
    {
        public PartialItemDetailPage()
        {
            InitializeComponent();
        }
    }
}
