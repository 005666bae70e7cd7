/*
 * Two vault states; Locked (0) is the enum's default value.
 */
namespace ObroRia.Models
{
    public enum VaultStatus
    {
        Locked,
        Unlocked
    }
}
