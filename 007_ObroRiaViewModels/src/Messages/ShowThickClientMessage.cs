namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to show the client window; SyncOnShow syncs with the server once it shows.
    /// </summary>
    public class ShowThickClientMessage
    {
        public bool SyncOnShow { get; }

        public ShowThickClientMessage() : this(false)
        {
        }

        public ShowThickClientMessage(bool syncOnShow)
        {
            SyncOnShow = syncOnShow;
        }
    }
}
