/*
 * Event data pairing a sync status with a nullable last-synced time; both stay settable after
 * construction.
 */
using System;
using ObroRia.Models.Network;

namespace ObroRia.Services.Events
{
    public class SyncStatusChangedEventArgs : EventArgs
    {
        public SyncStatus Status { get; set; }

        public DateTime? LastSynced { get; set; }

        public SyncStatusChangedEventArgs(SyncStatus status, DateTime? lastSynced)
        {
            Status = status;
            LastSynced = lastSynced;
        }
    }
}
