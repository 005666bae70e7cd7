namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the update banner to show an error text.
    /// </summary>
    public class ShowErrorBannerMessage
    {
        public string ErrorMessage { get; }

        public ShowErrorBannerMessage(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }
    }
}
