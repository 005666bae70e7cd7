namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to show the client window. Carries no data.
    /// </summary>
    public class ShowSettingsMessage
    {
    }
}
