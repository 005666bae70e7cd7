/*
 * Pairs a vault item with an integer rank, both fixed at construction.
 */
namespace ObroRia.Models.VaultItems
{
    public class RankedVaultItem
    {
        public VaultItem Item { get; private set; }
        public int Rank { get; private set; }

        public RankedVaultItem(VaultItem item, int rank)
        {
            Item = item;
            Rank = rank;
        }
    }
}
