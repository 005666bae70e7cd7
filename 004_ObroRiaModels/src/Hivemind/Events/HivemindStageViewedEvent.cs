using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    /// <summary>An onboarding stage the user reached, for a new account or a login.</summary>
    public class HivemindStageViewedEvent : HivemindEvent
    {
        public HivemindStageViewedEvent(string stage, string deviceName, bool? isNewAccount, bool? isLogin, string platformVersion, string clientType, string clientVersion) : base(EventType.StageViewed, platformVersion, clientType, clientVersion)
        {
            Stage = stage;
            DeviceName = deviceName;
            IsNewAccount = isNewAccount;
            IsLogin = isLogin;
        }

        [JsonProperty("stage")] public string Stage { get; }
        [JsonProperty("deviceName")] public string DeviceName { get; }
        [JsonProperty("isNewAccount")] public bool? IsNewAccount { get; }
        [JsonProperty("isLogin")] public bool? IsLogin { get; }
    }
}
