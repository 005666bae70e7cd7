/*
 * Carries a vault item filter as a type and trashed-flag pair, set only by the constructors.
 */
using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    public class SetVaultItemFilterMessage
    {
        public (VaultItemType type, bool trashed) Filter { get; private set; }

        public SetVaultItemFilterMessage()
        {
            // With no arguments, the filter has a null type and a false trashed flag.
            Filter = (null, false);
        }

        public SetVaultItemFilterMessage((VaultItemType type, bool trashed) filter)
        {
            Filter = filter;
        }

        public SetVaultItemFilterMessage(VaultItemType type, bool trashed)
        {
            Filter = (type, trashed);
        }
    }
}
