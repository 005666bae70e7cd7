/*
 * Keeps the host resolver supplied with a public suffix list file and a domains list. When the
 * vault unlocks, the file in the app data folder is checked against the SHA-1 checksum held by the
 * vault service. If the file is missing or does not match, it is replaced from the embedded
 * resource, and then the resolver is given its path. SyncDomainsAsync and UpdateSuffixListAsync
 * pull fresh data from the API, and each one first stamps its last-checked time, which is cached
 * in memory and persisted. The checksum in the vault must be rewritten after every write of the
 * file, or the next unlock restores the embedded copy.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Threading.Tasks;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Common;
using ObroRia.Common.Extensions;
using ObroRia.Models.HostResolver;

namespace ObroRia.Services.Implementations
{
    // This is internal not for any special reason other than the fact that there is no need for it to be public
    // So in case we should need something like this in a different assembly we can switch it to public
    internal class HostResolverSyncService : IHostResolverSyncService
    {
        internal static readonly string PSL_FILENAME = "public_suffix_list.dat";
        // We need to combine the namespaces as we can't pull from a sibling folder so if we changes the name of the PSL_FILENAME we need to change the EMBEDDED_PSL as well
        internal static readonly string EMBEDDED_PSL = "ObroRia.Services.Resources.public_suffix_list.dat";

        /// <summary>
        /// Persistence keys under which the sync timestamps are stored.
        /// </summary>
        internal static class HostResolverSyncPersistenceKey
        {
            public static readonly string LastCheckedForUpdates = "host_resolver_last_checked_for_updates";
            public static readonly string LastDownloadedSuffixList = "host_resolver_sync_last_downloaded_suffix_list";
            public static readonly string LastCheckedSuffixList = "host_resolver_sync_last_checked_suffix_list";
        }
        
        /// <summary>
        /// Cache for LastCheckedDomains; null means the value has not yet been read from
        /// persistence.
        /// </summary>
        private DateTime? _lastCheckedDomains = null;
        public DateTime LastCheckedDomains
        {
            get
            {
                if (_lastCheckedDomains.HasValue)
                {
                    return _lastCheckedDomains.Value;
                }
                // On first read this loads the stored time and falls back to DateTime.MinValue
                // when nothing is stored, so a sync that never ran looks older than any real time;
                // the value is then cached, so later reads skip persistence.
                Result<DateTime> result = PersistenceService.GetObject<DateTime>(HostResolverSyncPersistenceKey.LastCheckedForUpdates);
                _lastCheckedDomains = result.IsSuccess
                    ? result.Value
                    : DateTime.MinValue;
                return _lastCheckedDomains.Value;
            }
            private set
            {
                // Cache and stored value are updated together, so later reads in this instance and
                // in a new one agree.
                _lastCheckedDomains = value;
                PersistenceService.Persist(HostResolverSyncPersistenceKey.LastCheckedForUpdates, value);
            }
        }

        private DateTime? _lastCheckedSuffixList = null;
        public DateTime LastCheckedSuffixList
        {
            get
            {
                if (_lastCheckedSuffixList.HasValue)
                {
                    return _lastCheckedSuffixList.Value;
                }
                // Same lazy load as LastCheckedDomains, under its own key and with the same
                // DateTime.MinValue fallback.
                Result<DateTime> result = PersistenceService.GetObject<DateTime>(HostResolverSyncPersistenceKey.LastCheckedSuffixList);
                _lastCheckedSuffixList = result.IsSuccess
                    ? result.Value
                    : DateTime.MinValue;
                return _lastCheckedSuffixList.Value;
            }
            private set
            {
                _lastCheckedSuffixList = value;
                PersistenceService.Persist(HostResolverSyncPersistenceKey.LastCheckedSuffixList, value);
            }
        }

        private IPersistenceService PersistenceService { get; }
        private IApiClientService ApiClientService { get; }
        private IHostResolverService HostResolverService { get; }
        private IVaultInternal VaultService { get; }
        private IAppConfiguration AppConfiguration { get; }
        private ILoggerService Logger { get; }

        /// <summary>
        /// The same path is written, hashed and passed to the resolver, so all three steps always
        /// refer to one file.
        /// </summary>
        internal string PslPath => Path.Combine(AppConfiguration.AppDataPath, PSL_FILENAME);

        public HostResolverSyncService(IPersistenceService persistenceService, IApiClientService apiClientService, IHostResolverService hostResolverService, IVaultInternal vaultService, IAppConfiguration appConfiguration, ILoggerService logger)
        {
            PersistenceService = persistenceService;
            ApiClientService = apiClientService;
            HostResolverService = hostResolverService;
            VaultService = vaultService;
            AppConfiguration = appConfiguration;
            Logger = logger;

            // Each VaultUnlocked event reruns LoadPublicSuffixList, which verifies the file
            // against the checksum read from the vault service.
            VaultService.VaultUnlocked += VaultService_VaultUnlocked;
        }

        private void VaultService_VaultUnlocked(object sender, EventArgs e)
        {
            LoadPublicSuffixList();
        }

        private void LoadPublicSuffixList()
        {
            // if the Psl is invalid and since we have no way to check online if we should update we need to re place the file with the embedded one
            if (!VerifyPsl())
            {
                WritePackagedSuffixList();
            }
            // The resolver only gets the path after the file has passed verification or been
            // rewritten from the embedded copy.
            HostResolverService.SetPublicSuffixList(PslPath);
        }

        private void WritePackagedSuffixList()
        {
            using (var packagedPslStream = GetType().Assembly.GetManifestResourceStream(EMBEDDED_PSL))
            {
                // File.Create truncates any existing file, so the embedded copy fully replaces a
                // missing or mismatched one.
                using (var pslFileStream = File.Create(PslPath))
                {
                    packagedPslStream.CopyTo(pslFileStream);
                }
            }

            // The hash is taken after both streams are disposed, so it covers the complete written
            // file; storing it makes the next VerifyPsl return true.
            string checksum = CalculateFileChecksum(PslPath);
            VaultService.UpdatePslChecksum(checksum);
        }

        /// <summary>
        /// compares our previously downloaded file with the current one
        /// </summary>
        private bool VerifyPsl()
        {
            // Returns false when the file is missing, when the vault holds no checksum, or when
            // the hashes differ; any false leads to the embedded copy being written.
            if (!File.Exists(PslPath))
            {
                return false;
            }
            Result<string> result = VaultService.GetPslChecksum();
            return result.IsSuccess && result.Value == CalculateFileChecksum(PslPath);
        }

        public async Task<Result> SyncDomainsAsync()
        {
            // The time is recorded before the request, so a failed request still counts as a
            // check.
            LastCheckedDomains = DateTime.UtcNow;

            return await ApiClientService.GetDomainsAsync()
                .Then((Domains domains) =>
                {
                    // as this is cheap we want to set as soon as possible
                    HostResolverService.SetDomainsList(domains);
                    // The resolver receives the domains before they are persisted, so it already
                    // has them even if Persist fails.
                    return PersistenceService.Persist(HostResolverPersistenceKey.Domains, domains);
                });
        }

        public async Task<Result> UpdateSuffixListAsync()
        {
            LastCheckedSuffixList = DateTime.UtcNow;

            // Last-modified time of the list already stored, read from the vault; a failed read
            // counts as no known download and forces one.
            Result<DateTime> lastDownloadedResult = VaultService.GetPslLastModified();

            Result<DateTime> lastModifiedResult = await ApiClientService.GetPublicSuffixListLastModifiedAsync();
            if (!lastModifiedResult.IsSuccess)
            {
                return Result.Failure(lastModifiedResult.Error);
            }
            // A download happens when no stored time exists or the server copy is newer: a stored
            // time earlier than the server's triggers it, while equal times skip to Success.
            if (!lastDownloadedResult.IsSuccess || lastDownloadedResult.Value < lastModifiedResult.Value)
            {
                Result<Stream> suffixListResult = await ApiClientService.GetPublicSuffixListAsync();
                if (!suffixListResult.IsSuccess)
                {
                    return Result.Failure(suffixListResult.Error);
                }
                try
                {
                    using (Stream pslStream = suffixListResult.Value)
                    {
                        // File.Create overwrites the current list; an IOException during the copy
                        // is handled by the catch below.
                        using (FileStream fileStream = File.Create(PslPath))
                        {
                            await pslStream.CopyToAsync(fileStream);
                        }
                    }
                    // Hashed after the streams are closed so the checksum covers the whole file;
                    // it goes to the vault only after the resolver has been given the new path.
                    string checksum = CalculateFileChecksum(PslPath);
                    return HostResolverService.SetPublicSuffixList(PslPath)
                        .Then(() => VaultService.UpdatePslChecksum(checksum));
                }
                catch (IOException ex)
                {
                    Logger.Log(ex);
                    // File errors from writing or hashing are logged and returned as a
                    // communications error instead of being thrown.
                    return Result.Failure(ErrorType.CommunicationsError);
                }
            }
            return Result.Success();
        }

        private string CalculateFileChecksum(string path)
        {
            using (FileStream fileStream = new FileStream(path, FileMode.Open))
            {
                using (SHA1Managed sha1 = new SHA1Managed())
                {
                    byte[] hash = sha1.ComputeHash(fileStream);
                    // BitConverter.ToString gives uppercase hex pairs joined by dashes, e.g. bytes
                    // 0x0A and 0xFF become 0A-FF and then 0AFF, so a SHA-1 hash becomes 40 hex
                    // characters, the form compared in VerifyPsl and stored in the vault.
                    return BitConverter.ToString(hash).Replace("-", "");
                }
            }
        }
    }
}
