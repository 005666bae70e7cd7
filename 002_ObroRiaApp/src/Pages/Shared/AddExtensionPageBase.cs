/*
 * Base page for adding the browser extension: on Loaded it notifies the view model and starts the
 * app's websocket server, and it opens the view model's extension URLs in a named browser
 * executable.
 */
using System.Diagnostics;
using System.Windows;
using ObroRia.ViewModels.Client.Onboarding;

namespace ObroRia.App.Pages.Shared
{
    public abstract class AddExtensionPageBase : System.Windows.Controls.Page
    {
        protected abstract AddExtensionViewModel ViewModel { get; }

        protected AddExtensionPageBase()
        {
            Loaded += AddExtensionPageBase_Loaded;
        }

        private void AddExtensionPageBase_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.Loaded();
            ((App)Application.Current).StartWebsocketServer();
        }

        protected void OpenWebpage(string url, string browser)
        {
            try
            {
                Process.Start(browser, url);
            }
            catch (System.ComponentModel.Win32Exception noBrowser)
            {
                // If that executable cannot be started, the bare URL goes to Process.Start; a
                // second failure is ignored.
                try
                {
                    Process.Start(url);
                }
                catch (System.ComponentModel.Win32Exception win32Exception)
                {
                }
            }
        }

        protected void OpenChromeExtensionPage()
        {
            OpenWebpage(ViewModel.ChromeExtensionUrl, "chrome.exe");
        }

        protected void OpenFirefoxExtensionPage()
        {
            OpenWebpage(ViewModel.FirefoxExtensionUrl, "firefox.exe");
        }
    }
}
