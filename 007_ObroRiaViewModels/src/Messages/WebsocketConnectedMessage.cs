namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Tells that a browser extension connected to the app.
    /// </summary>
    public class WebsocketConnectedMessage
    {
        public string Browser { get; }

        public WebsocketConnectedMessage(string browser)
        {
            Browser = browser;
        }
    }
}
