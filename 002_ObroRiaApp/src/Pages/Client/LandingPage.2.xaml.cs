/*
 * Shows the landing page defined in markup; its Loaded handler is empty, so this code adds no
 * behavior.
 */
namespace ObroRia.App.Pages.Client
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : Page
    {
        public LandingPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
