namespace ObroRia.Services.Interfaces
{
    /// <summary>
    /// Ways a user can interact with a banner.
    /// </summary>
    public enum BannerInteractionType
    {
        Show,
        Click,
        Dismiss,
        // The view models' names for the same interactions.
        View = Show,
        Shown = Show,
        Clicked = Click,
        Close = Dismiss,
        Closed = Dismiss
    }
}
