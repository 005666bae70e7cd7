/*
 * Reports whether sync is enabled, when it last ran and its current status, and runs a server sync
 * asynchronously. LastSynced is nullable, so it may hold no value, and SyncStatusChanged is raised
 * when the status changes.
 */
using System;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models;
using ObroRia.Models.Network;
using ObroRia.Models.VaultItems;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface ISyncService
    {
        event EventHandler<SyncStatusChangedEventArgs> SyncStatusChanged;

        bool IsSyncEnabled { get; }

        DateTime? LastSynced { get; }

        SyncStatus SyncStatus { get; }

        Task<Result> SyncWithServerAsync();
    }
}
