/*
 * Read-only view of the running app's environment: a production flag, build stream, device and OS
 * identity, app version and data folder path.
 */
using System;

namespace ObroRia.Services.Interfaces
{
    public interface IAppConfiguration
    {        
        bool IsProd { get; }

        BuildStream Stream { get; }

        string DeviceName { get; }

        Version AppVersion { get;  }

        string OSVersionNumber { get; }

        string OSFriendlyName { get; }

        string AppDataPath { get; }

    }
}
