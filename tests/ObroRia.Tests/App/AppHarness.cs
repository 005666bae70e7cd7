using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ObroRia.Common;
using ObroRia.Models.Achievements;
using ObroRia.Services.Interfaces;
using Xunit;

// The native crypto library keeps one key ring per process, as on a real device: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObroRia.App.Services
{
    /// <summary>The app's notification service shows WPF windows; here desktop notifications are off and nothing is shown.</summary>
    sealed class NotificationService : INotificationService
    {
        public NotificationService(ISettingsService settings)
        {
        }

        public bool DesktopNotificationEnabled => false;

        public void ShowAchievementNotification(AchievementDefinition achievement)
        {
        }

        public void ShowMultiAchievementNotification(List<AchievementDefinition> achievements)
        {
        }

        public void ShowOTPCopiedNotification(string website)
        {
        }
    }
}

namespace ObroRia.Tests.App
{
    /// <summary>
    /// One device: the app's own AppServiceCatalogue over a data folder of its own (the app keeps
    /// its data under LocalApplicationData, which is XDG_DATA_HOME here).
    /// </summary>
    public sealed class Device : IDisposable
    {
        public Device()
        {
            DataHome = Path.Combine(Path.GetTempPath(), "obroria-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataHome);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
            Services = new ObroRia.App.Services.AppServiceCatalogue();
        }

        public string DataHome { get; }

        public ObroRia.Services.ServiceCatalogueBase Services { get; }

        public static string NewEmail() => $"user{Guid.NewGuid():N}@example.test";

        public void Dispose()
        {
            Services.Dispose();
        }
    }

    /// <summary>
    /// A device on the server stand-in (never the code's own hosts). An unlock starts a sync a
    /// second later and each change one more; they end before the vault locks, since closing the
    /// database under a running sync fails it.
    /// </summary>
    public sealed class ServerDevice : IAsyncDisposable
    {
        private readonly Device _device;

        public ServerDevice()
        {
            Assert.NotNull(Environment.GetEnvironmentVariable("OBRORIA_API_ROOT"));
            _device = new Device();
        }

        public ObroRia.Services.ServiceCatalogueBase S => _device.Services;

        /// <summary>Waits for the sync that the last unlock or change started, then syncs.</summary>
        public async Task<Result> SyncAsync()
        {
            await Task.Delay(1100);
            Result result;
            while ((result = await S.SyncService.SyncWithServerAsync()).Error?.Type == ErrorType.AlreadySyncing)
            {
                await Task.Delay(50);
            }
            return result;
        }

        public async Task LockAsync()
        {
            await SyncAsync();
            S.VaultService.LockVault();
        }

        public async ValueTask DisposeAsync()
        {
            await LockAsync();
            _device.Dispose();
        }
    }
}
