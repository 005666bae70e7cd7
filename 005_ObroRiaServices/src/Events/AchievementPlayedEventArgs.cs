/*
 * Event data wrapping the user achievement that was played, fixed at construction and read-only.
 */
using System;
using ObroRia.Models.Achievements;

namespace ObroRia.Services.Events
{
    public class AchievementPlayedEventArgs : EventArgs
    {
        public UserAchievement Achievement { get; }

        public AchievementPlayedEventArgs(UserAchievement a)
        {
            Achievement = a;
        }
    }
}
