namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to put the text on the clipboard; ClearAfterTimeout clears it again later.
    /// </summary>
    public class UpdateClipboardMessage
    {
        public string Text { get; }

        public bool ClearAfterTimeout { get; }

        public UpdateClipboardMessage(string text) : this(text, false)
        {
        }

        public UpdateClipboardMessage(string text, bool clearAfterTimeout)
        {
            Text = text;
            ClearAfterTimeout = clearAfterTimeout;
        }
    }
}
