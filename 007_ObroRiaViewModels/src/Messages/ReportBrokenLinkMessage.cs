namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the report window for the current query's URL. Carries no data.
    /// </summary>
    public class ReportBrokenLinkMessage
    {
    }
}
