using Newtonsoft.Json;

namespace ObroRia.Models
{
    /// <summary>An ApiVaultItem that also names the client version that wrote it.</summary>
    public class VersionedApiVaultItem : ApiVaultItem
    {
        public VersionedApiVaultItem(ApiVaultItem item, string version)
            : base(item.Uuid, item.VaultUuid, item.ItemUuid, item.PreviousUuid, item.KeyGenerator, item.DateSynced, item.Metadata, item.Content)
        {
            Version = version;
        }

        [JsonProperty("version")] public string Version { get; }
    }
}
