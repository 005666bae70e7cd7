using System.Windows.Controls;

namespace ObroRia.App.Pages.Client
{
    /// <summary>
    /// Interaction logic for LandingPage.xaml
    /// </summary>
    public partial class LandingPage : Page
    {
        /// <summary>
        /// Has no logic beyond loading its XAML.
        /// </summary>
        public LandingPage()
        {
            InitializeComponent();
        }
    }
}
