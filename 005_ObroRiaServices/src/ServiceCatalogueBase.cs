/*
 * Abstract base for the service catalogue: it exposes each service as a property with a protected
 * setter and offers a virtual Init method per service that builds the default implementation from
 * dependencies passed in. The base class itself never assigns these properties or calls the Init
 * methods, so a derived class must build the services in an order where each method's arguments
 * already exist. For example, persistence and encryption come before InitAccountInfoService, and
 * account info, vault and encryption come before InitApiClientService. Overriding one Init method
 * swaps that implementation while the others stay as they are.
 */
using ObroRia.Services.Implementations;
using ObroRia.Services.Interfaces;
using System;
using ObroRia.Services.HttpMessageHandlers;
using ObroRia.Services.Interfaces.Internal;
using System.Net.Http;

namespace ObroRia.Services
{
    public abstract class ServiceCatalogueBase : IServiceCatalogue
    {
        /// <summary>
        /// Called on every read of VaultItemInteractor, so it must be assigned before the first
        /// read; whether callers share one instance depends on what the delegate returns.
        /// </summary>
        protected Func<IVaultItemInteractor> VaultItemInteractorInitializer { get; set; }

        public IAchievementService AchievementService { get; protected set; }
        public IAccountInfoService AccountInfoService { get; protected set; }
        public IDiagnosticService DiagnosticService { get; protected set; }
        public IApiClientService ApiClientService { get; protected set; }
        public IAppConfiguration AppConfiguration { get; protected set; }
        public IAuthenticationService AuthenticationService { get; protected set; }
        public IAutoUpdateService AutoUpdateService { get; protected set; }
        public ICertificateService CertificateService { get; protected set; }
        public ICertificateAuthenticationService CertificateAuthenticationService { get; protected set; }
        public ICreditCardService CreditCardService { get; protected set; }
        public IEncryptionService EncryptionService { get; protected set; }
        public IExportService ExportService { get; protected set; }
        public IFaviconService FaviconService { get; protected set; }
        public IHostResolverService HostResolverService { get; protected set; }
        public IImportService ImportService { get; protected set; }
        public ILoggerService LoggerService { get; protected set; }
        public IOTPService OTPService { get; protected set; }
        public IPasswordService PasswordService { get; protected set; }
        public IPersistenceService PersistenceService { get; protected set; }
        public IQRCodeService QRCodeService { get; protected set; }
        public ISearchService SearchService { get; protected set; }
        public ISettingsService SettingsService { get; protected set; }
        public ISyncService SyncService { get; protected set; }
        public IVaultItemInteractor VaultItemInteractor { get => VaultItemInteractorInitializer(); }
        public IVaultItemService VaultItemService { get; protected set; }
        public IVaultService VaultService { get; protected set; }
        public IBackupKitService BackupKitService { get; protected set; }
        public IHivemindService HivemindService { get; protected set; }
        public INotificationService NotificationService { get; protected set; }
        public IBannerService BannerService { get; protected set; }

        /// <summary>
        /// Standard dispose pattern: it runs the virtual cleanup with disposing true, then
        /// GC.SuppressFinalize tells the runtime not to run a finalizer for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in the base; derived classes override it to release what they own when disposing
        /// is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Needs the authentication, API client, hivemind, notification and storage services, so it
        /// can only be built after all of them.
        /// </summary>
        protected virtual IAchievementService InitAchievementService(IPersistenceService persistence, IAuthenticationService auth, IApiClientService api, ILoggerService logger, IHivemindService hivemind, INotificationService notificationService, Interfaces.Internal.IStorageService storageService)
        {
            return new AchievementService(persistence, auth, api, logger, hivemind, notificationService, storageService);
        }

        protected virtual ICertificateAuthenticationService InitCertificateAuthenticationService(IAppConfiguration configuration, ILoggerService loggerService)
        {
            return new CertificateAuthenticationService(configuration, loggerService);
        }

        /// <summary>
        /// Returns the internal encryption interface, which the API client, SRP and authentication
        /// factories take as a parameter.
        /// </summary>
        protected virtual IEncryptionInternal InitEncryptionService(ILoggerService logger)
        {
            return new EncryptionService(logger);
        }

        protected virtual IPasswordService InitPasswordService(IPersistenceService persistence)
        {
            return new PasswordService(persistence);
        }

        protected virtual IOTPService InitOTPService(IEncryptionService encryption)
        {
            return new OTPService(encryption);
        }

        protected virtual IAutoUpdateService InitAutoUpdateService(IAppConfiguration appConfig, ILoggerService logger, Interfaces.Internal.IStorageService storage, IPersistenceService persistence)
        {
            return new AutoUpdateService(appConfig, logger, storage, persistence);
        }

        protected virtual IVaultItemService InitVaultItemService(IEncryptionService encryption, IPasswordService password, ILoggerService logger, IHostResolverService hostResolver)
        {
            return new VaultItemService(encryption, password, logger, hostResolver);
        }

        /// <summary>
        /// Returns the internal account interface that InitApiClientService, InitSyncService and
        /// InitAuthenticationService require; InitBannerService takes the public one.
        /// </summary>
        protected virtual Interfaces.Internal.IAccountInfoInternal InitAccountInfoService(IPersistenceService persistence, IEncryptionService encryption)
        {
            return new AccountInfoService(persistence, encryption);
        }

        protected virtual ISearchService InitSearchService(Interfaces.Internal.IVaultInternal vault, IHostResolverService hostResolver)
        {
            return new SearchService(vault, hostResolver);
        }

        protected virtual ISettingsService InitSettingsService(IPersistenceService persistence, ILoggerService logger)
        {
            return new SettingsService(persistence, logger);
        }

        protected virtual IApiClientService InitApiClientService(Interfaces.Internal.IAccountInfoInternal accountInfo, IVaultItemService vaultItem, IVaultService vault, IAppConfiguration appConfig, ILoggerService logger, Interfaces.Internal.IEncryptionInternal encryption, IDiagnosticService diagnostics)
        {
            // HTTP calls go through EncryptingHttpMessageHandler, which wraps an HttpClientHandler
            // with UseCookies off so the inner handler does not use a cookie container; the same
            // accountInfo and vault instances go to both the handler and the client.
            var encryptingMessageHandler = new EncryptingHttpMessageHandler(new HttpClientHandler {UseCookies = false}, encryption, accountInfo, vault);
            // The constructor takes diagnostics before logger, an order that differs from this
            // method's parameter list.
            return new ApiClientService(accountInfo, vaultItem, vault, appConfig, diagnostics, logger, encryptingMessageHandler);
        }

        /// <summary>
        /// Needs the host resolver sync service, so InitHostResolverSyncService, and through it
        /// InitApiClientService and InitHostResolverService, must run first.
        /// </summary>
        protected virtual ISyncService InitSyncService(Interfaces.Internal.IVaultInternal vault, IApiClientService apiClient, IVaultItemService vaultItem, IPersistenceService persistence, ILoggerService logger, IHivemindService hivemind, IAchievementService achievement, IAutoUpdateService autoUpdate, Interfaces.Internal.IAccountInfoInternal accountInfo, IHostResolverSyncService hostResolverSync)
        {
            return new SyncService(vault, apiClient, vaultItem, persistence, logger, hivemind, achievement, autoUpdate, accountInfo, hostResolverSync);
        }

        protected virtual Interfaces.Internal.ISrpAuthService InitSrpAuthService(Interfaces.Internal.IEncryptionInternal encryption, IApiClientService apiClient)
        {
            return new SrpAuthService(encryption, apiClient);
        }

        /// <summary>
        /// Takes the SRP service from InitSrpAuthService, which itself needs the API client.
        /// </summary>
        protected virtual IAuthenticationService InitAuthenticationService(Interfaces.Internal.ISrpAuthService srpAuth, Interfaces.Internal.IAccountInfoInternal accountInfo, IApiClientService apiClient, Interfaces.Internal.IEncryptionInternal encryption, IVaultService vault, IPersistenceService persistence, IDiagnosticService diagnostics, ILoggerService logger)
        {
            return new AuthenticationService(srpAuth, accountInfo, apiClient, encryption, vault, persistence, diagnostics, logger);
        }

        protected virtual ICertificateService InitCertificateService(IPersistenceService persistence, IEncryptionService encryption, ILoggerService logger)
        {
            return new CertificateService(persistence, encryption, logger);
        }

        protected virtual IFaviconService InitFaviconService(IPersistenceService persistence, Interfaces.Internal.IStorageService storage, IAppConfiguration appConfig, IHostResolverService hostResolver, IVaultService vault, ILoggerService logger)
        {
            return new FaviconService(persistence, storage, appConfig, hostResolver, vault, logger);
        }

        protected virtual ICreditCardService InitCreditCardService()
        {
            return new CreditCardService();
        }

        /// <summary>
        /// Depends on the API client and the host resolver, so it is built after both and before
        /// InitSyncService.
        /// </summary>
        protected virtual IHostResolverSyncService InitHostResolverSyncService(IPersistenceService persistence, IApiClientService api, IHostResolverService hostResolverService, Interfaces.Internal.IVaultInternal vaultService, IAppConfiguration appConfiguration, ILoggerService logger)
        {
            return new HostResolverSyncService(persistence, api, hostResolverService, vaultService, appConfiguration, logger);
        }

        protected virtual IHostResolverService InitHostResolverService(IPersistenceService persistence)
        {
            return new HostResolverService(persistence);
        }

        /// <summary>
        /// Two factories fill the single IDiagnosticService role: this one needs the API client,
        /// while the logging one below needs only the logger.
        /// </summary>
        protected virtual IDiagnosticService InitKibanaDiagnosticService(IAppConfiguration config, IApiClientService api)
        {
            return new KibanaDiagnosticService(config, api);
        }

        protected virtual IDiagnosticService InitLoggingDiagnosticService(ILoggerService logger)
        {
            return new LoggingDiagnosticService(logger);
        }

        protected virtual IExportService InitExportService(IApiClientService api, Interfaces.Internal.IVaultInternal vault, IVaultItemService vaultItem, ILoggerService logger)
        {
            return new ExportService(api, vault, vaultItem, logger);
        }

        /// <summary>
        /// Most other factories take the persistence service, and it needs only the logger and
        /// configuration, so it can be built early.
        /// </summary>
        protected virtual IPersistenceService InitPersistenceService(ILoggerService logger, IAppConfiguration appConfig)
        {
            return new PersistenceService(logger, appConfig);
        }

        protected virtual IBannerService InitBannerService(IPersistenceService  persistence, IAccountInfoService accountInfo, IAchievementService achievementService, IDiagnosticService diagnostic, IHivemindService hivemind)
        {
            return new BannerService(persistence, accountInfo, achievementService, diagnostic, hivemind);
        }
    }
}
