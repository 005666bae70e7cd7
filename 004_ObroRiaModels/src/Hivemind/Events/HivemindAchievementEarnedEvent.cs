using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    public class HivemindAchievementEarnedEvent : HivemindEvent
    {
        public HivemindAchievementEarnedEvent(string achievementId, string platformVersion, string clientType, string clientVersion) : base(EventType.AchievementEarned, platformVersion, clientType, clientVersion)
        {
            AchievementId = achievementId;
        }

        [JsonProperty("achievementId")] public string AchievementId { get; }
    }
}
