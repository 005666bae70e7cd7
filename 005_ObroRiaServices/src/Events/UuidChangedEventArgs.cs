/*
 * Event data holding the previous and new UUID strings, so handlers see both sides of the change.
 */
using System;

namespace ObroRia.Services.Events
{
    public class UuidChangedEventArgs : EventArgs
    {
        public string OldUuid { get; set; }

        public string NewUuid { get; set; }

        public UuidChangedEventArgs(string oldUuid, string newUuid)
        {
            OldUuid = oldUuid;
            NewUuid = newUuid;
        }
    }
}
