using System;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to confirm and log out; OnAccept runs when the user confirms.
    /// </summary>
    public class LogoutMessage
    {
        public Action OnAccept { get; }

        public LogoutMessage() : this(null)
        {
        }

        public LogoutMessage(Action onAccept)
        {
            OnAccept = onAccept;
        }
    }
}
