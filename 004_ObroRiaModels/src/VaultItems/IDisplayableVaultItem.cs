/*
 * Internal read-only contract for the name and detail text a vault item shows.
 */
namespace ObroRia.Models.VaultItems
{
    internal interface IDisplayableVaultItem
    {
        string Name { get; }

        string Detail { get; }
    }
}
