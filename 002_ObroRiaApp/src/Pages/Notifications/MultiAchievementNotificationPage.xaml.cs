/*
 * Shows a list of unlocked achievements through the page's view model, with a button that opens
 * the achievements view and then closes the window hosting the page.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.Achievements;
using ObroRia.ViewModels.Notifications;

namespace ObroRia.App.Pages.Notifications
{
    public partial class MultiAchievementNotificationPage : Page
    {
        private MultiAchievementNotificationViewModel ViewModel => DataContext as MultiAchievementNotificationViewModel;

        public MultiAchievementNotificationPage()
        {
            InitializeComponent();
        }

        public MultiAchievementNotificationPage(List<AchievementDefinition> achievements)
            : this()
        {
            // This relies on InitializeComponent, run through this(), having set a
            // MultiAchievementNotificationViewModel as DataContext; any other DataContext makes
            // ViewModel null and this line throws.
            ViewModel.Achievements = achievements;
        }

        private void ViewAchievements_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowAchievements();
            // Window.GetWindow returns null for a page not hosted in a window, and the close is
            // then skipped.
            Window.GetWindow(this)?.Close();
        }
    }
}
