/*
 * Match ranks from 1 to 4. Members that share a number are the same value and can't be told apart
 * at runtime.
 */
namespace ObroRia.Models.VaultItems
{
    public enum MatchRankVaultItem
    {
        //1
        Empty = 1,
        Username = 1,

        //2
        Website = 2,
        CCType = 2,
        CCHint = 2,
        NoteHintContains = 2,
        NameContains = 2,

        //3
        NameStartsWith = 3,

        //4
        HostnameMatch = 4
    }
}
