/*
 * Describes a change to vault items: a change type plus, where it applies, the item and the item
 * it replaced. Instances come only from the static factories, each pairing one change type with
 * the items it needs; RemoveAll and Refresh carry no items, so Item and OldItem stay null.
 */
using System;
using ObroRia.Models.VaultItems;

namespace ObroRia.Services.Events
{
    public class VaultItemChangedEventArgs : EventArgs
    {
        public VaultItemChangeType Type { get; private set; }

        public VaultItem Item { get; private set; } = null;

        public VaultItem OldItem { get; private set; } = null;

        /// <summary>
        /// Private so callers must go through the factories below, which keep Type consistent with
        /// which items are filled.
        /// </summary>
        private VaultItemChangedEventArgs(VaultItemChangeType type, VaultItem item = null, VaultItem oldItem = null)
        {
            Type = type;
            Item = item;
            OldItem = oldItem;
        }

        public static VaultItemChangedEventArgs New(VaultItem item)
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.NewItem, item);
        }

        /// <summary>
        /// Parameters run old then new while the constructor takes new then old, so the factories
        /// swap them; keep this when adding factories.
        /// </summary>
        public static VaultItemChangedEventArgs Update(VaultItem oldItem, VaultItem item)
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.UpdateItem, item, oldItem);
        }

        public static VaultItemChangedEventArgs UpdateQuietly(VaultItem oldItem, VaultItem item)
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.UpdateQuietly, item, oldItem);
        }

        public static VaultItemChangedEventArgs Remove(VaultItem item)
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.RemoveItem, item);
        }

        public static VaultItemChangedEventArgs RemoveAll()
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.RemoveAll);
        }

        public static VaultItemChangedEventArgs Refresh()
        {
            return new VaultItemChangedEventArgs(VaultItemChangeType.Refresh);
        }
    }

    /// <summary>
    /// Each alias shares its original's value, so both names compare equal and can't both be case
    /// labels in one switch.
    /// </summary>
    public enum VaultItemChangeType
    {
        NewItem,
        UpdateItem,
        UpdateQuietly,
        RemoveItem,
        RemoveAll,
        Refresh,
        // The item lists' names for the same changes.
        Create = NewItem,
        Update = UpdateItem,
        DateFilledUpdate = UpdateQuietly,
        Delete = RemoveItem,
        All = RemoveAll,
        SyncComplete = Refresh
    }
}
