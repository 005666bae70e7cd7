/*
 * Unlock outcome states; Unlocked is an alias of Success, and both have value 1.
 */
namespace ObroRia.Models.Client
{
    public enum UnlockState
    {
        Normal,
        Success,
        Error,
        Unlocked = Success
    }
}
