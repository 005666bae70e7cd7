/*
 * Achievement filter choices; None shares value 0 with ShowAll, so default(AchievementFilterType)
 * is both.
 */
namespace ObroRia.Models.Achievements
{
    public enum AchievementFilterType
    {
        ShowAll,
        Locked,
        Unlocked,
        None = ShowAll
    }
}
