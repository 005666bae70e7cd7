namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Ways a user can interact with a banner.
    /// </summary>
    public enum BannerInteractionType
    {
        Show,
        Click,
        Dismiss
    }
}
