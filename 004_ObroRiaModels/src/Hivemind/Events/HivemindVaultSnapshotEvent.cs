using Newtonsoft.Json;

namespace ObroRia.Models.Hivemind.Events
{
    /// <summary>How many items of each kind the vault holds.</summary>
    public class HivemindVaultSnapshotEvent : HivemindEvent
    {
        public HivemindVaultSnapshotEvent(string platformVersion, string clientType, string clientVersion, int logins, int creditCards, int notes) : base(EventType.VaultSnapshot, platformVersion, clientType, clientVersion)
        {
            Logins = logins;
            CreditCards = creditCards;
            Notes = notes;
        }

        [JsonProperty("logins")] public int Logins { get; }
        [JsonProperty("creditCards")] public int CreditCards { get; }
        [JsonProperty("notes")] public int Notes { get; }
    }
}
