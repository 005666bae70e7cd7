using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Controls;
using ObroRia.App.Services;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.ViewModels.Client.Onboarding;

namespace ObroRia.App.Pages.Shared
{
    public abstract class AddExtensionPageBase: Page
    {
        protected AddExtensionPageBase()
        {
            Loaded += AddExtensionPageBase_Loaded;
        }

        private void AddExtensionPageBase_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The websocket server is started again on every load of the page.
            ViewModel.Loaded();
            ((App)System.Windows.Application.Current).StartWebsocketServer();
        }

        protected abstract AddExtensionViewModel ViewModel { get; }

        protected void OpenWebpage(string url, string browser)
        {
            try
            {
                // Try the named browser first. If it cannot be started, open the URL with the
                // system default handler. If that fails too, nothing happens.
                Process.Start(browser, url);
            }
            catch (Win32Exception)
            {
                try
                {
                    Process.Start(url);
                }
                catch (Win32Exception)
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
