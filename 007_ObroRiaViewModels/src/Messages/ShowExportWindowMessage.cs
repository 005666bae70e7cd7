namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the export window. Carries no data.
    /// </summary>
    public class ShowExportWindowMessage
    {
    }
}
