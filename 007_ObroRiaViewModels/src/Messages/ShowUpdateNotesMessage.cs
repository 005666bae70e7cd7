namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to show the client window with the update notes. Carries no data.
    /// </summary>
    public class ShowUpdateNotesMessage
    {
    }
}
