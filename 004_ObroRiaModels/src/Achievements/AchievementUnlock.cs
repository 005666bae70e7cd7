using System;
using Newtonsoft.Json;

namespace ObroRia.Models.Achievements
{
    /// <summary>One user's state of one achievement, as stored and synced.</summary>
    public class AchievementUnlock
    {
        /// <summary>A locked achievement that nobody has seen yet.</summary>
        public AchievementUnlock(string achievementId) : this(achievementId, false, null, null, null, 0, null, false, false)
        {
        }

        [JsonConstructor]
        public AchievementUnlock(string achievementId, bool completed, bool? watched, DateTime? timestamp, string groupId, int priority, DateTime? freshUntil, bool seen, bool eligibleForDiscount)
        {
            AchievementId = achievementId;
            Completed = completed;
            Watched = watched;
            Timestamp = timestamp;
            GroupId = groupId;
            Priority = priority;
            FreshUntil = freshUntil;
            Seen = seen;
            EligibleForDiscount = eligibleForDiscount;
        }

        [JsonProperty("achievementId")] public string AchievementId { get; }
        [JsonProperty("completed")] public bool Completed { get; }
        [JsonProperty("watched")] public bool? Watched { get; }
        [JsonProperty("timestamp")] public DateTime? Timestamp { get; }
        [JsonProperty("groupId")] public string GroupId { get; }
        [JsonProperty("priority")] public int Priority { get; }
        [JsonProperty("freshUntil")] public DateTime? FreshUntil { get; }
        [JsonProperty("seen")] public bool Seen { get; }
        [JsonProperty("eligibleForDiscount")] public bool EligibleForDiscount { get; }
    }
}
