namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to open the import window; ShowSkipMessage starts it on the onboarding page.
    /// </summary>
    public class ShowImportWindowMessage
    {
        public bool ShowSkipMessage { get; }

        public ShowImportWindowMessage(bool showSkipMessage)
        {
            ShowSkipMessage = showSkipMessage;
        }
    }
}
