/*
 * Kinds of host match for a vault item, from ExactMatch (0) to No (4).
 */
namespace ObroRia.Models.VaultItems
{
    public enum HostMatch
    {
        ExactMatch,
        WhitelistMatch,
        Match,
        DomainMatch,
        No
    }
}
