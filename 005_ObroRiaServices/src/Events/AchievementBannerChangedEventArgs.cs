/*
 * Event data holding the achievement banner's new state, fixed at construction and read-only
 * afterwards.
 */
using System;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Events
{
    public class AchievementBannerChangedEventArgs : EventArgs
    {
        public AchievementBannerState State { get; }

        public AchievementBannerChangedEventArgs(AchievementBannerState state)
        {
            State = state;
        }
    }
}
