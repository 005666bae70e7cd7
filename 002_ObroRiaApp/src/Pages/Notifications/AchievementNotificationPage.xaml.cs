/*
 * Shows one unlocked achievement, handed to the page's view model, with a button that opens the
 * achievements view and then closes the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using ObroRia.Models.Achievements;
using ObroRia.ViewModels.Notifications;

namespace ObroRia.App.Pages.Notifications
{
    public partial class AchievementNotificationPage : Page
    {
        protected AchievementNotificationViewModel ViewModel => DataContext as AchievementNotificationViewModel;

        public AchievementNotificationPage()
        {
            InitializeComponent();
        }

        public AchievementNotificationPage(AchievementDefinition achievement)
            : this()
        {
            // The chained this() runs InitializeComponent first, so the DataContext view model
            // must already be an AchievementNotificationViewModel here, or ViewModel is null and
            // this throws.
            ViewModel.Achievement = achievement;
        }

        private void ViewAchievements_Click(object sender, RoutedEventArgs e)
        {
            App.Current.ShowAchievements();
            Window.GetWindow(this)?.Close();
        }
    }
}
