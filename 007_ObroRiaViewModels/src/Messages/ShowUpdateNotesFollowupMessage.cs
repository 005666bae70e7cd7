namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Tells the update banners to show the update notes. Carries no data.
    /// </summary>
    public class ShowUpdateNotesFollowupMessage
    {
    }
}
