/*
 * Event data holding an update status, set at construction and still settable afterwards.
 */
using System;
using ObroRia.Models.Network;

namespace ObroRia.Services.Events
{
    public class UpdateStatusChangedEventArgs : EventArgs
    {
        public UpdateStatus Status { get; set; }

        public UpdateStatusChangedEventArgs(UpdateStatus status)
        {
            Status = status;
        }
    }
}
