namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the report window with the log attached. Carries no data.
    /// </summary>
    public class ReportLogMessage
    {
    }
}
