namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the add-browser-extension window. Carries no data.
    /// </summary>
    public class ShowAddExtensionWindowMessage
    {
    }
}
