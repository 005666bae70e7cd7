/*
 * Exposes the state of an app update check: release notes, installer path, update version, status
 * and last check time. Events fire when an update is ready and when its status changes, and
 * CheckForUpdateAsync returns its outcome as a bool.
 */
using System;
using System.Threading.Tasks;
using ObroRia.Models.Network;
using ObroRia.Services.Events;

namespace ObroRia.Services.Interfaces
{
    public interface IAutoUpdateService
    {

        string ReleaseNotes { get; }

        string InstallerFilePath { get; }

        Version UpdateVersion { get; }

        UpdateStatus Status { get; }

        DateTime LastChecked { get; }

        event EventHandler<EventArgs> UpdateReady;

        event EventHandler<UpdateStatusChangedEventArgs> UpdateStatusChanged;

        Task<bool> CheckForUpdateAsync();
    }
}
