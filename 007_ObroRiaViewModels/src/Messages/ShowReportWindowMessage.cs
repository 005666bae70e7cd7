namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the report window with the given details and notes.
    /// </summary>
    public class ShowReportWindowMessage
    {
        public string Details { get; }

        public string Notes { get; }

        public ShowReportWindowMessage(string details, string notes)
        {
            Details = details;
            Notes = notes;
        }
    }
}
