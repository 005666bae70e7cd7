namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to close and run the downloaded update installer. Carries no data.
    /// </summary>
    public class UpdateClientMessage
    {
    }
}
