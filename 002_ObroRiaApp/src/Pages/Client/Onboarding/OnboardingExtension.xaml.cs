/*
 * Onboarding step that offers browser extensions: the ViewModel override narrows the inherited
 * property to AddExtensionViewModel, and the Chrome and Firefox buttons each call the matching
 * inherited helper that opens that browser's extension page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ObroRia.App.Pages.Shared;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.App.Windows;

namespace ObroRia.App.Pages.Client.Onboarding
{
    public partial class OnboardingExtension
    {
        /// <summary>
        /// Returns null if DataContext holds any other type.
        /// </summary>
        protected override AddExtensionViewModel ViewModel => DataContext as AddExtensionViewModel;

        public OnboardingExtension()
        {
            InitializeComponent();
        }

        /**************************************************
         * Handlers.
         **************************************************/
        private void ChromeButton_Click(object sender,
                                        RoutedEventArgs e)
        {
           OpenChromeExtensionPage();
        }

        private void FirefoxButton_Click(object sender,
                                         RoutedEventArgs e)
        {
            OpenFirefoxExtensionPage();
        }
    }
}
