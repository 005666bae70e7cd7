/*
 * Records an item awaiting deletion by its uuid and the uuid of its vault. Both values are set
 * only by the constructor.
 */
namespace ObroRia.Models.VaultItems
{
    public class PendingDelete
    {
        public string Uuid { get; private set; }
        public string VaultUuid { get; private set; }

        public PendingDelete(string uuid, string vaultUuid)
        {
            Uuid = uuid;
            VaultUuid = vaultUuid;
        }
    }
}
