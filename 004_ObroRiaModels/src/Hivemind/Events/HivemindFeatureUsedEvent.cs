using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    public class HivemindFeatureUsedEvent : HivemindEvent
    {
        public HivemindFeatureUsedEvent(string feature, string platformVersion, string clientType, string clientVersion) : base(EventType.FeatureUsed, platformVersion, clientType, clientVersion)
        {
            Feature = feature;
        }

        [JsonProperty("feature")] public string Feature { get; }
    }
}
