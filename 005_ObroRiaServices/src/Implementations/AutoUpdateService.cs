using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ObroRia.Common;
using ObroRia.Models.Network;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;

namespace ObroRia.Services.Implementations
{
    /// <summary>The auto update service downloads and initiates the installation of a new version of app.</summary>
    internal class AutoUpdateService : IAutoUpdateService
    {
        #region const and static

        private const string UPDATE_LINK_INTERNAL = "https://updates.example/app/internal/update.json";
        private const string UPDATE_LINK_BETA = "https://updates.example/app/beta/update.json";
        private const string UPDATE_LINK_RELEASE = "https://updates.example/app/release/downloads/windows/update.json";

        //maps to AppStream values.
        private static readonly string[] UPDATE_LINKS = new string[]
        {
            UPDATE_LINK_INTERNAL,
            UPDATE_LINK_BETA,
            UPDATE_LINK_RELEASE
        };

        private static class PersistenceKey
        {
            public const string LastUpdated = "autoupdate_lastupdated";
        }

        #endregion

        #region back fields

        /// <summary>The time of the last update check</summary>
        private DateTime? _lastChecked;

        /// <summary>The client used to download the update</summary>
        private HttpClient _client;

        /// <summary>The status of the update process</summary>
        private UpdateStatus _status;

        #endregion

        #region public events

        /// <summary>The event that is raised when an update is ready to install</summary>
        public event EventHandler<EventArgs>? UpdateReady;

        /// <summary>The event that is raised when the state changes</summary>
        public event EventHandler<UpdateStatusChangedEventArgs>? UpdateStatusChanged;

        /// <summary>The time of the last update check</summary>
        public DateTime LastChecked
        {
            get
            {
                if (_lastChecked.HasValue)
                {
                    return _lastChecked.Value;
                }

                var lastCheckResult = PersistenceService.GetString(PersistenceKey.LastUpdated);
                // A missing, empty or unparsable value becomes DateTime.MinValue and is cached, so
                // storage is read at most once.
                _lastChecked = lastCheckResult.IsSuccess && 
                               !string.IsNullOrEmpty(lastCheckResult.Value) &&
                               DateTime.TryParse(lastCheckResult.Value, out var lastCheck)
                    ? lastCheck
                    : DateTime.MinValue;
                return _lastChecked.Value;
            }
            private set
            {
                _lastChecked = value;
                // The "u" format drops fractions of a second, so a value reloaded later can differ
                // from the cached one by less than a second.
                PersistenceService.Persist(PersistenceKey.LastUpdated, value.ToString("u"));
            }
        }

        #endregion

        #region public properties

        /// <summary>The service used to get the application configuration</summary>
        private IAppConfiguration AppConfiguration { get; }

        /// <summary>The logger service</summary>
        private ILoggerService LoggerService { get; }

        /// <summary>The storage service</summary>
        private IStorageService StorageService { get; }

        /// <summary>Persistence service</summary>
        private IPersistenceService PersistenceService { get; }

        /// <summary>The release notes for the update.</summary>
        public string? ReleaseNotes { get; private set; }

        /// <summary>The version number of the update</summary>
        public Version UpdateVersion { get; private set; }

        /// <summary>The HTTP client for the HTTP requests</summary>
        private HttpClient Client
        {
            get
            {
                if (_client == null)
                {
                    // GetAsync buffers the whole body by default, so this ten-minute timeout also
                    // covers the installer download.
                    _client = new HttpClient
                    {
                        Timeout = new TimeSpan(0, 10, 0)
                    };
                }

                return _client;
            }
            set
            {
                _client = value;
            }
        }

        /// <summary>The link that points to the update file</summary>
        private string UpdateLink
        {
            get
            {
                // The array is indexed by the enum's integer value, so the array order must match
                // the enum order.
                var link = UPDATE_LINKS[(int)AppConfiguration.Stream];
                // OBRORIA_UPDATE_ROOT (a test setting) puts another root, e.g. a server on this machine, in place of the link's host and keeps its path.
                return Environment.GetEnvironmentVariable("OBRORIA_UPDATE_ROOT") is string root ? root + new Uri(link).AbsolutePath : link;
            }
        }

        public string InstallerFilePath
        {
            get
            {
                // The name is fixed, so every download overwrites the previous installer.
                return Path.Combine(AppConfiguration.AppDataPath, "update.exe");
            }
        }
        #endregion

        /// <summary>Creates a new instance of the <see cref="AutoUpdateService" /> class</summary>
        /// <param name="appConfiguration">The service used to get the application configuration</param>
        /// <param name="loggerService">The logger service</param>
        /// <param name="storageService">The storage service</param>
        public AutoUpdateService(IAppConfiguration appConfiguration, ILoggerService loggerService, IStorageService storageService, IPersistenceService persistenceService)
        {
            AppConfiguration = appConfiguration;
            LoggerService = loggerService;
            StorageService = storageService;
            PersistenceService = persistenceService;

            _status = UpdateStatus.UpToDate;
        }

        #region public methods

        /// <summary>The current status of the update check</summary>
        public UpdateStatus Status
        {
            get
            {
                return _status;
            }
            private set
            {
                // The event fires only on an actual change; setting the same status twice raises
                // nothing.
                if (value != _status)
                {
                    _status = value;
                    UpdateStatusChanged?.Invoke(this, new UpdateStatusChangedEventArgs(_status));
                }
            }
        }

        /// <summary>Check if there is new stable version available</summary>
        /// <returns>bool value indicating if an update is available</returns>
        public async Task<bool> CheckForUpdateAsync()
        {
            // A call made while a check or download is running returns false instead of starting a
            // second one.
            switch (Status)
            {
                case UpdateStatus.CheckingForUpdate:
                case UpdateStatus.DownloadingUpdate:
                    return false;
            }

            // Recorded before the request, so failed checks also count as checks.
            LastChecked = DateTime.UtcNow;
            Status = UpdateStatus.CheckingForUpdate;

            var update = await GetUpdateManifestAsync();

            if (update == null)
            {
                Status = UpdateStatus.UpdateCheckFailed;
                return false;
            }

            // An equal version counts as up to date.
            if (update.Version <= AppConfiguration.AppVersion)
            {
                Status = UpdateStatus.UpToDate;
                return false;
            }

            ReleaseNotes = await DownloadReleaseNotes(update.ReleaseNotesUrl, update.Version);

            // UpdateVersion is null until the first download. Version's <= operator then yields
            // false, so the first newer manifest always triggers a download. After that, an
            // installer already on disk for this version or a later one is reused.
            if (update.Version <= UpdateVersion && StorageService.FileExists(InstallerFilePath))
            {
                Status = UpdateStatus.UpdateReady;
                UpdateReady?.Invoke(this, EventArgs.Empty);
                return true;
            }

            // Set before downloading. If the download fails the file is deleted below, so the
            // FileExists check above prevents a later call from reusing it.
            UpdateVersion = update.Version;

            Status = UpdateStatus.DownloadingUpdate;

            var is64 = IntPtr.Size == 8;
            // IntPtr.Size is 8 only in a 64-bit process, which selects the 64-bit installer. Both
            // downloads write to the same path.
            if (await DownloadInstaller(is64 ? update.InstallerUrl : update.Installer32Url) && StorageService.FileExists(InstallerFilePath))
            {
                Status = UpdateStatus.UpdateReady;
                UpdateReady?.Invoke(this, EventArgs.Empty);
                return true;
            }

            // Removes any partial file so it is never treated as a ready installer.
            if (StorageService.FileExists(InstallerFilePath))
            {
                StorageService.DeleteFile(InstallerFilePath);
            }

            Status = UpdateStatus.UpdateCheckFailed;

            return false;
        }

        /// <summary>Download the update's manifest</summary>
        private async Task<UpdateManifest?> GetUpdateManifestAsync()
        {
            try
            {
                var result = await Client.GetAsync(UpdateLink);
                if (result.IsSuccessStatusCode)
                {
                    var json = await result.Content.ReadAsStringAsync();
                    var update = JsonConvert.DeserializeObject<UpdateManifest>(json);
                    return update;
                }

                LoggerService.Log($"AutoUpdateService: GetUpdateManifest error {((int)result.StatusCode)} {result.ReasonPhrase}", LogLevel.Warn);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
            }

            // Any non-success status or exception, including a timeout or bad JSON, yields null,
            // which the caller reports as UpdateCheckFailed.
            return null;
        }

        /// <summary>Download the release notes for the update</summary>
        /// <param name="url">The url to the release notes</param>
        /// <param name="version">The version of the release notes</param>
        private async Task<string?> DownloadReleaseNotes(string url, Version version)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            try
            {
                var result = await Client.GetAsync(url);
                if (result.IsSuccessStatusCode)
                {
                    var json = await result.Content.ReadAsStringAsync();
                    var notesResult = JsonConvert.DeserializeObject<UpdateNotes>(json);
                    var notes = new StringBuilder();
                    // For version 1.2.3 with two notes this produces three lines: "ObroRia 1.2.3",
                    // "- first", "- second".
                    notes.AppendLine($"ObroRia {version}");
                    foreach (var item in notesResult.Notes)
                    {
                        notes.AppendLine("- " + item);
                    }

                    return notes.ToString();
                }

                LoggerService.Log($"AutoUpdateService: DownloadReleaseNotes error {((int)result.StatusCode)} {result.ReasonPhrase}", LogLevel.Warn);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
            }

            return null;
        }

        /// <summary>Download the installer to <see cref="InstallerFilePath" /></summary>
        /// <param name="url">The url to download the update from</param>
        private async Task<bool> DownloadInstaller(string url)
        {
            try
            {
                var result = await Client.GetAsync(url);
                if (result.IsSuccessStatusCode)
                {
                    // The whole installer is held in memory before it is written.
                    var data = await result.Content.ReadAsByteArrayAsync();
                    await StorageService.WriteDataAsync(InstallerFilePath, data);

                    return StorageService.FileExists(InstallerFilePath);
                }

                LoggerService.Log($"AutoUpdateService: DownloadInstaller error {((int)result.StatusCode)} {result.ReasonPhrase}", LogLevel.Warn);
            }
            catch (Exception ex)
            {
                LoggerService.Log(ex);
            }

            return false;
        }

        #endregion
    }
}
