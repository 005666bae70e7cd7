using System.Collections.Generic;
using ObroRia.Models.Achievements;

namespace ObroRia.ViewModels.Notifications
{
    /// <summary>
    /// The notification for several achievements unlocked together.
    /// </summary>
    public class MultiAchievementNotificationViewModel : ObroRiaViewModel
    {
        private List<AchievementDefinition> _achievements;

        public List<AchievementDefinition> Achievements
        {
            get => _achievements;
            set
            {
                if (value != _achievements)
                {
                    _achievements = value;
                    RaisePropertyChanged();
                }
            }
        }
    }
}
