/*
 * SetQuery returns ranked vault items for a query, optionally filtered by item type or trashed
 * state. A parameterless Clear and a VaultItemChanged event complete the interface.
 */
using System;
using System.Collections.Generic;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface IVaultItemInteractor
    {
        event EventHandler<VaultItemChangedEventArgs> VaultItemChanged;

        List<RankedVaultItem> SetQuery(string query, VaultItemType type = null, bool trashed = false);

        void Clear();
    }
}
