using ObroRia.Models.Achievements;

namespace ObroRia.ViewModels.Notifications
{
    /// <summary>
    /// The notification for one unlocked achievement.
    /// </summary>
    public class AchievementNotificationViewModel : ObroRiaViewModel
    {
        private AchievementDefinition _achievement;

        public AchievementDefinition Achievement
        {
            get => _achievement;
            set
            {
                if (value != _achievement)
                {
                    _achievement = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
