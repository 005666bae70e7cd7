using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// The user's achievements: the shipped definitions merged with the unlocks kept locally and
    /// synced with the server.
    /// </summary>
    public interface IAchievementService
    {
        event EventHandler<AchievementUnlockedEventArgs> AchievementUnlocked;

        event EventHandler<AchievementPlayedEventArgs> AchievementPlayed;

        event EventHandler<EventArgs> AchievementsUpdated;

        int PendingAchievementsCount { get; }

        int GetAchievementDiscountThreshold();

        Task<Result> SyncAchievementsAsync();

        List<UserAchievement> GetAchievements();

        List<UserAchievement> GetUnseenAchievements();

        UserAchievement GetAchievement(string achievementId);

        Task<Result> UnlockAchievementAsync(string achievementId, Action onFinish = null, bool replayIfUnlocked = false);

        Task<Result> SeenAchievementAsync(string achievementId);

        bool HasPendingAchievement();

        bool HasUnseenAchievement();

        List<UserAchievement> GetPendingAchievements();

        UserAchievement GetPendingAchievement();

        void AchievementFinishedPlaying(UserAchievement achievement);

        /// <summary>Downloads the achievement's GIF into the folder and returns its path.</summary>
        Task<Result<string>> SaveAchievementGIF(UserAchievement achievement, string downloadFolder);
    }
}
