/*
 * Code-behind for a page that offers Chrome and Firefox extension buttons, handing each click to
 * the base page's opener, and a Done button that closes the hosting window.
 */
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Onboarding;
using System.Windows;

namespace ObroRia.App.Pages.Client.Settings.Extra
{
    /// <summary>
    /// Interaction logic for SettingsAddExtensionPage.xaml
    /// </summary>
    public partial class SettingsAddExtensionPage : AddExtensionPageBase
    {
        /// <summary>
        /// Gets the view model
        /// </summary>
        protected override AddExtensionViewModel ViewModel => DataContext as AddExtensionViewModel;

        /// <summary>
        /// Public C-tor
        /// </summary>
        public SettingsAddExtensionPage()
        {
            InitializeComponent();
        }

        private void ChromeButton_Click(object sender, RoutedEventArgs e)
        {
            OpenChromeExtensionPage();
        }

        private void FirefoxButton_Click(object sender, RoutedEventArgs e)
        {
            OpenFirefoxExtensionPage();
        }

        private void DoneButton_Click(object sender, RoutedEventArgs e)
        {
            // GetWindow yields null when the page is not hosted in a window, and the
            // null-conditional call then skips closing.
            Window.GetWindow(this)?.Close();
        }
    }
}
