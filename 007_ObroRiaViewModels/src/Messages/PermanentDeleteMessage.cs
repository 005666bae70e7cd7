using System;
using ObroRia.Models.VaultItems;

namespace ObroRia.ViewModels.Messages
{
    /// <summary>
    /// Asks the app to confirm a permanent delete of Count items (Item is shown when there is one);
    /// OnAccept runs when the user confirms.
    /// </summary>
    public class PermanentDeleteMessage
    {
        public VaultItem Item { get; }

        public int Count { get; }

        public Action OnAccept { get; }

        public PermanentDeleteMessage(VaultItem item, Action onAccept, int count = 1)
        {
            Item = item;
            OnAccept = onAccept;
            Count = count;
        }
    }
}
