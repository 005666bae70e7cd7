using System;
using System.Collections.Generic;
using System.IO;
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
}
