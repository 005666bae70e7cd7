using System;
using ObroRia.Models.Achievements;

namespace ObroRia.Services.Events
{
    public class AchievementUnlockedEventArgs : EventArgs
    {
        public UserAchievement Achievement { get; }

        /// <summary>True when the achievement was already unlocked and is only replayed.</summary>
        public bool IsReplay { get; }

        /// <summary>A subscriber sets this to suppress the built-in notification.</summary>
        public bool Handled { get; set; }

        public AchievementUnlockedEventArgs(UserAchievement achievement, bool isReplay)
        {
            Achievement = achievement;
            IsReplay = isReplay;
        }
    }
}
