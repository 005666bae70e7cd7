/*
 * Displays a detail page defined entirely in markup; the constructor only initializes its
 * components.
 */
namespace ObroRia.App.Pages.Extension.VaultItemDetailPage
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for PartialItemDetailPage.xaml
    /// </summary>
    public partial class PartialItemDetailPage : Page
    {
        public PartialItemDetailPage()
        {
            InitializeComponent();
        }
    }
}
