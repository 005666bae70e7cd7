namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Display states for the achievement banner.
    /// </summary>
    public enum AchievementBannerState
    {
        Hidden,
        Minimized,
        Full,
        // The view models' names for the same states.
        Small = Minimized,
        Large = Full
    }
}
