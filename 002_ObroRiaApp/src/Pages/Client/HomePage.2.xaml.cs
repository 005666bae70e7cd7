/*
 * Hosts the client's main page: routed commands switch the detail frame between the vault item
 * list, settings and achievements, and pass filter and lock requests to the view model. On load it
 * removes the client window's size limits, sets a minimum width of 1000, allows resizing and
 * starts the app's websocket server.
 */
namespace ObroRia.App.Pages.Client
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using ObroRia.App.Pages.Client.Achievements;
    using ObroRia.App.Pages.Client.Settings;
    using ObroRia.App.Windows;
    using ObroRia.Models;
    using ObroRia.ViewModels.Client;

    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        private HomePageViewModel ViewModel => DataContext as HomePageViewModel;

        public HomePage()
        {
            InitializeComponent();
        }

        private void ShowVaultItemList()
        {
            // A new list page is built only when a different page is showing, so a filter change
            // keeps the existing list.
            if (!(DetailFrame.Content is VaultItemListPage))
            {
                DetailFrame.Content = new VaultItemListPage();
            }
        }

        private void MenuItemSelected_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Parameters that are not a MenuItem are ignored.
            if (e.Parameter is ObroRia.Models.MenuItem menuItem)
            {
                ShowVaultItemList();
                // The list page is shown first so the filter applies to a visible list.
                ViewModel?.SetVaultItemFilterCommand.Execute(menuItem);
            }
        }

        private void LockVault_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.LockVaultCommand.Execute(e.Parameter);
        }

        private void ShowSettingsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Settings and achievements get a new page instance on each command, unlike the list.
            DetailFrame.Content = new SettingsMenuPage();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Skipped when the application is not an App or its ClientWindow is not yet set.
            if (Application.Current is App app && app.ClientWindow != null)
            {
                ClientWindow clientWindow = app.ClientWindow;
                clientWindow.MaxWidth = double.PositiveInfinity;
                clientWindow.MaxHeight = double.PositiveInfinity;
                clientWindow.MinWidth = 1000;
                clientWindow.ResizeMode = ResizeMode.CanResize;
                app.StartWebsocketServer();
            }
        }

        private void ShowAchievementsPage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DetailFrame.Content = new Achievements.AchievementsPage();
        }
    }
}
