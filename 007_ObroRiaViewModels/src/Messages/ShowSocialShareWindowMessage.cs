namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the social share window. Carries no data.
    /// </summary>
    public class ShowSocialShareWindowMessage
    {
    }
}
