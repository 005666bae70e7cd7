using System;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services.Events
{
    public class AchievementBannerChangedEventArgs : EventArgs
    {
        private AchievementBannerState State { get; }

        public AchievementBannerChangedEventArgs(AchievementBannerState state)
        {
            State = state;
        }
    }
}
