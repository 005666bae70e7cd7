using ObroRia.Common;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to fill the password into the browser's focused field.
    /// </summary>
    public class FillPasswordMessage
    {
        public DisposableString Password { get; }

        public FillPasswordMessage(DisposableString password)
        {
            Password = password;
        }
    }
}
