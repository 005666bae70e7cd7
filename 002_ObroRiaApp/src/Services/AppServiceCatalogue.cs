/*
 * Builds the application's whole service graph once, in the constructor, by passing each service
 * into the constructors of the services that need it, then publishes them all through inherited
 * properties. The call order is the dependency order: each Init call can only receive services
 * made above it, so moving a line above one of its inputs would use an undeclared local and not
 * compile. The diagnostic aggregator breaks the one cycle: it is created empty, handed to the
 * vault, API client, authentication and banner services, and only filled once the API client
 * exists.
 */
using System;
using ObroRia.Services;
using ObroRia.Services.Implementations;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Services.NetFramework;

namespace ObroRia.App.Services
{
    sealed class AppServiceCatalogue : ServiceCatalogueBase
    {
        public AppServiceCatalogue() : base()
        {
            // Services hold this same instance, which gets its entries only after every service
            // below is built.
            var diag = new AggregatingDiagnosticService();
            // Because of circular initialization dependencies, these things have to be coded set up in this weird arrangement.
            var appConfig = InitAppConfiguration();
            // Credit card and storage take no inputs; storage must exist before the logger, which
            // receives it.
            var creditCard = InitCreditCardService();
            var storage = InitStorageService();
            // The logger takes the configuration and storage, both built just above.
            var logger = InitLoggerService(appConfig, storage);
            var qrCode = InitQRCodeService();
            var encryption = InitEncryptionService(logger);
            // Persistence is an input to most later services, including host resolver, password,
            // settings and vault, so it sits early.
            var persistence = InitPersistenceService(logger, appConfig);
            var hostResolver = InitHostResolverService(persistence);
            var password = InitPasswordService(persistence);
            var otp = InitOTPService(encryption);
            var settings = InitSettingsService(persistence, logger);
            var certificate = InitCertificateService(persistence, encryption, logger);
            var certificateAuth = InitCertificateAuthenticationService(appConfig, logger);
            // Vault items need encryption, password, logger and host resolver, all built just
            // above.
            var vaultItem = InitVaultItemService(encryption, password, logger, hostResolver);
            var autoUpdate = InitAutoUpdateService(appConfig, logger, storage, persistence);
            var accountInfo = InitAccountInfoService(persistence, encryption);
            var vault = InitVaultService(persistence, encryption, vaultItem, accountInfo, appConfig, settings, logger, diag);
            var favicon = InitFaviconService(persistence, storage, appConfig, hostResolver, vault, logger);
            var search = InitSearchService(vault, hostResolver);
            // The API client needs the vault and account info, which is why the diagnostic entry
            // that needs the API client cannot be created until later.
            var apiClient = InitApiClientService(accountInfo, vaultItem, vault, appConfig, logger, encryption, diag);
            // Host sync is built here because the sync service below takes it.
            var hostSync = InitHostResolverSyncService(persistence, apiClient, hostResolver, vault, appConfig, logger);
            var export = InitExportService(apiClient, vault, vaultItem, logger);
            // Hivemind needs the API client, so it comes after it and before achievements and
            // sync, which take it.
            var hivemind = InitHivemindService(apiClient, appConfig, logger);
            var chromeImport = InitChromeImportService(appConfig, vault, vaultItem, password, hostResolver, logger);
            var firefoxImport = InitFirefoxImportService(appConfig, vault, vaultItem, password, hostResolver, logger, storage);
            var csv = InitCSVImportService(appConfig, vault, vaultItem, password, hostResolver, creditCard, logger);
            // Import wraps the CSV and both browser importers, so those three must already exist.
            var import = InitImportService(appConfig, csv, chromeImport, firefoxImport);
            var srpAuth = InitSrpAuthService(encryption, apiClient);
            // Authentication combines SRP, the API client and the vault, and must precede
            // achievements, which take it as an input.
            var authentication = InitAuthenticationService(srpAuth, accountInfo, apiClient, encryption, vault, persistence, diag, logger);
            var notification = InitNotificationService(settings);
            var achievement = InitAchievementService(persistence, authentication, apiClient, logger, hivemind, notification, storage);
            // Sync is near the end because it takes ten services, including achievements,
            // auto-update and host sync.
            var syncService = InitSyncService(vault, apiClient, vaultItem, persistence, logger, hivemind, achievement, autoUpdate, accountInfo, hostSync);
            var backupKit = InitBackupKitService();
            // The banner service takes the achievement, hivemind and diagnostic services, so it is
            // built after all of them.
            var alert = InitBannerService(persistence, accountInfo, achievement, diag, hivemind);

            // Initialize the diagnostic logger with the loggers we need to track.
            diag.Add(InitLoggingDiagnosticService(logger));
            diag.Add(InitKibanaDiagnosticService(appConfig, apiClient));

            // A factory rather than an instance: each call makes a new interactor, all sharing the
            // one vault, search and authentication services captured here.
            VaultItemInteractorInitializer = () => new VaultItemInteractor(vault, search, authentication);

            // Properties are set only after every Init call returns, so an exception during
            // construction leaves none of them assigned.
            AchievementService = achievement;
            AccountInfoService = accountInfo;
            DiagnosticService = diag;
            ApiClientService = apiClient;
            AppConfiguration = appConfig;
            AuthenticationService = authentication;
            AutoUpdateService = autoUpdate;
            CertificateService = certificate;
            CertificateAuthenticationService = certificateAuth;
            CreditCardService = creditCard;
            EncryptionService = encryption;
            ExportService = export;
            FaviconService = favicon;
            HostResolverService = hostResolver;
            ImportService = import;
            LoggerService = logger;
            OTPService = otp;
            PasswordService = password;
            PersistenceService = persistence;
            QRCodeService = qrCode;
            SearchService = search;
            SettingsService = settings;
            SyncService = syncService;
            VaultItemService = vaultItem;
            VaultService = vault;
            BackupKitService = backupKit;
            HivemindService = hivemind;
            NotificationService = notification;
            BannerService = alert;
        }

        protected override void Dispose(bool disposing)
        {
            // The base class is disposed first; then, on an explicit dispose only, the vault is
            // disposed if it implements IDisposable, and it is the only service this override
            // disposes.
            base.Dispose(disposing);
            if (disposing)
            {
                (VaultService as IDisposable)?.Dispose();
            }
        }

        private IAppConfiguration InitAppConfiguration()
        {
            // Always the production configuration, so data lives under the ObroRia folder rather
            // than the staging one.
            return new AppConfiguration(true);
        }

        private ILoggerService InitLoggerService(IAppConfiguration config, IStorageService storageService)
        {
            return new LoggerService(config, storageService);
        }

        private IStorageService InitStorageService()
        {
            return new StorageService();
        }

        private IVaultInternal InitVaultService(IPersistenceService persistence,
                                       IEncryptionService encryption,
                                       IVaultItemService vaultItem,
                                       IAccountInfoService accountInfo,
                                       IAppConfiguration appConfig,
                                       ISettingsService settingsService,
                                       ILoggerService logger,
                                       IDiagnosticService diagnostic)
        {
            // The migration service receives a factory, so a plain VaultService is built only when
            // the migration service calls it; it gets the same inputs as the returned vault except
            // the diagnostic service.
            var migrationService = new VaultMigrationService(() => new VaultService(
                                                                        persistence,
                                                                        encryption,
                                                                        vaultItem,
                                                                        accountInfo,
                                                                        appConfig,
                                                                        settingsService,
                                                                        logger));

            // The returned vault holds the migration service alongside the shared dependencies.
            return new UwpVaultService(                 persistence,
                                                        encryption,
                                                        vaultItem,
                                                        accountInfo,
                                                        appConfig,
                                                        settingsService,
                                                        logger,
                                                        diagnostic,
                                                        migrationService);
        }

        private IImportService InitImportService(IAppConfiguration config, ICSVImportService csvImport, IBrowserImportService chromeImport, IBrowserImportService firefoxImport)
        {
            return new ImportService(config, csvImport, chromeImport, firefoxImport);
        }

        private IBackupKitService InitBackupKitService()
        {
            return new BackupKitService();
        }

        private IQRCodeService InitQRCodeService()
        {
            return new QRCodeService();
        }

        private IHivemindService InitHivemindService(IApiClientService api, IAppConfiguration appConfig, ILoggerService logger)
        {
            return new HivemindService(api, appConfig, logger);
        }

        private INotificationService InitNotificationService(ISettingsService settings)
        {
            return new NotificationService(settings);
        }

        private IBrowserImportService InitChromeImportService(IAppConfiguration config, IVaultInternal vault, IVaultItemService vaultItem, IPasswordService password, IHostResolverService hostResolver, ILoggerService logger)
        {
            return new ImportBrowserChromeService(config, vault, vaultItem, password, hostResolver, logger);
        }

        private IBrowserImportService InitFirefoxImportService(IAppConfiguration config, IVaultInternal vault, IVaultItemService vaultItem, IPasswordService password, IHostResolverService hostResolver, ILoggerService logger, IStorageService storageService)
        {
            return new ImportBrowserFirefoxService(config, vault, vaultItem, password, hostResolver, logger, storageService);
        }

        private ICSVImportService InitCSVImportService(IAppConfiguration config, IVaultInternal vault, IVaultItemService vaultItem, IPasswordService password, IHostResolverService hostResolver, ICreditCardService creditCardService, ILoggerService logger)
        {
            return new ImportCSVService(config, vault, vaultItem, password, hostResolver, creditCardService, logger);
        }
    }
}
