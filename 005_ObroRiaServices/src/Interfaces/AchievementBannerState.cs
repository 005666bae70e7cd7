namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Display states for the achievement banner.
    /// </summary>
    public enum AchievementBannerState
    {
        Hidden,
        Minimized,
        Full
    }
}
