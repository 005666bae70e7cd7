using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    /// <summary>A usage event for the server's onboarding and feature statistics.</summary>
    public class HivemindEvent
    {
        public HivemindEvent(string eventType, string platformVersion, string clientType, string clientVersion)
        {
            Type = eventType;
            PlatformVersion = platformVersion;
            ClientType = clientType;
            ClientVersion = clientVersion;
        }

        [JsonProperty("eventType")] public string Type { get; }
        [JsonProperty("platform")] public string Platform { get; } = "windows";
        [JsonProperty("platformVersion")] public string PlatformVersion { get; }
        [JsonProperty("clientType")] public string ClientType { get; }
        [JsonProperty("clientVersion")] public string ClientVersion { get; }
    }

    /// <summary>The event names.</summary>
    public static class EventType
    {
        public const string AccountCreated = "accountCreated";
        public const string ReceiveDeviceKey = "receiveDeviceKey";
        public const string AchievementEarned = "achievementEarned";
        public const string DeviceAdded = "deviceAdded";
        public const string FeatureUsed = "featureUsed";
        public const string VaultSnapshot = "vaultSnapshot";
        public const string StageViewed = "stageViewed";
    }
}
