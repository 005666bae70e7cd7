using ObroRia.Models.Client;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks for a manual update check; only the banner of the requesting window answers.
    /// </summary>
    public class CheckForUpdateMessage
    {
        public WindowType Requester { get; }

        public CheckForUpdateMessage(WindowType requester)
        {
            Requester = requester;
        }
    }
}
