using Microsoft.Practices.Unity;
using System;
using ObroRia.Services.Implementations;
using ObroRia.Services.Interfaces;
using ObroRia.Services.Interfaces.Internal;
using ObroRia.Services.NetFramework;
using ObroRia.Services;

namespace ObroRia.App.Services
{
    /// <summary>
    /// Builds every app service once, in dependency order, and registers each as a single shared
    /// instance in the Unity container. The Init methods that are virtual let a subclass swap out
    /// individual services.
    /// </summary>
    internal class AppServiceCatalogue : ServiceCatalogueBase
    {
        public AppServiceCatalogue()
        {
            //do all init here and register

            //special cases that do not fit into the init schema well 
            //->you need something explicit /diagnostic service

            var diagnostic = new AggregatingDiagnosticService();

            //now do all you just do with a simple init method

            //just the basics at first
            //these are needed to setup diagnostic logger
            //these are set before

            //these are the basic things always necessary
            var appConfiguration = InitAppConfiguration();
            // The first group needs no other service, except the logger, which must come after
            // configuration and storage.
            var resolverService = InitHostResolverService();
            var creditCardService = InitCreditCardService();
            var storageService = InitStorageService();
            var loggerService = InitLoggerService(appConfiguration, storageService);
            var cryptoService = InitCryptoService();
            var qrCodeService = InitQRCodeService();
            //second circle, things almost everybody needs
            var encryption = InitEncryptionService(loggerService);
            // From here on each service takes only services created on earlier lines, so moving a
            // line above one of its arguments passes an unassigned variable and will not compile.
            var persistence = InitPersistenceService(loggerService, appConfiguration);
            var password = InitPasswordService(persistence);
            var settings = InitSettingsService(persistence, loggerService);
            var favicon = InitFaviconService(persistence, storageService, appConfiguration, resolverService, loggerService);
            //third circle, special needs, more specialized services some need service from second circle 
            var cert = InitCertificateService(persistence, encryption, cryptoService, loggerService);
            var certAuth = InitCertificateAuthenticationService(appConfiguration, loggerService);
            var vaultItemService = InitVaultItemService(encryption, password, loggerService); //for accessing VaultED from UI level without going into vault
            var update = InitAutoUpdateService(appConfiguration, loggerService, storageService, persistence);
            
            var accountInfoService = InitAccountInfoService(persistence, encryption);
            // The vault needs the vault item, account info and settings services, so it cannot
            // move above them.
            var vault = InitVaultService(persistence, encryption, vaultItemService, accountInfoService, appConfiguration, settings, loggerService);
            var search = InitSearchService(vault, resolverService);
            // The API client gets the aggregating diagnostic service while it still has no sinks.
            // The sinks are added further down.
            var crudNetwork = InitApiClientService(accountInfoService, vaultItemService, vault, appConfiguration, loggerService, encryption, diagnostic);
            var hivemindService = InitHivemindService(crudNetwork, appConfiguration);
            //fifth circle, the most special needs, services needs services from the 3rd and 4th circle. Services that often are on the outside 
            #region Import Provider

            var chromeImportService = InitChromeImportService(appConfiguration, vault, vaultItemService, password, resolverService, loggerService);
            var firefoxImportService = InitFirefoxImportService(appConfiguration, vault, vaultItemService, password, resolverService, loggerService, storageService);
            var csvImportService = InitCSVImportService(appConfiguration, vault, vaultItemService, password, resolverService, creditCardService, loggerService);

            // The import service reaches the CSV, Chrome and Firefox providers only through these
            // arguments. The providers are never registered on their own.
            var importService = InitImportService(appConfiguration, csvImportService, chromeImportService, firefoxImportService);

            #endregion

            #region Auth & Sync

            //experimental 
            var srp = InitSrpAuthService(encryption, crudNetwork);
            var authentication = InitAuthenticationService(srp, accountInfoService, crudNetwork, encryption, vault, persistence, diagnostic, loggerService);
            var notificationService = InitNotificationService(settings);
            var achievementService = InitAchievementService(persistence, authentication, crudNetwork, loggerService, hivemindService, notificationService);

            // Sync comes last among the network services because it needs achievements and
            // auto-update.
            var syncService = InitSyncService(vault, crudNetwork, vaultItemService, persistence, loggerService, hivemindService, achievementService, update);

            #endregion

            var backup = InitBackupKitService();

            //always add, this was added afterwards and now needs to be done explicitely
            diagnostic.Add(InitLoggingDiagnosticService(loggerService));
            // The Kibana sink needs the API client, so the diagnostic sinks can only be added
            // after crudNetwork exists.
            diagnostic.Add(InitKibanaDiagnosticService(appConfiguration, crudNetwork)); 
            //do special things 
            //VaultItemInteractor must be initialized here because of delayed crap initialization
            VaultItemInteractorInitializer = () => new VaultItemInteractor(vault, search, authentication);

            #region Register

            // RegisterInstance makes the container hand out these exact objects rather than
            // building new ones. Any interface resolved elsewhere has to be listed here.
            Container.RegisterInstance<IAchievementService>(achievementService);
            Container.RegisterInstance<IAppConfiguration>(appConfiguration);
            Container.RegisterInstance<IHostResolverService>(resolverService);
            Container.RegisterInstance<ICreditCardService>(creditCardService);
            Container.RegisterInstance<ILoggerService>(loggerService);
            Container.RegisterInstance<IStorageService>(storageService);
            Container.RegisterInstance<IPasswordService>(password);
            Container.RegisterInstance<ICryptoService>(cryptoService);
            Container.RegisterInstance<IQRCodeService>(qrCodeService);
            Container.RegisterInstance<INotificationService>(notificationService);

            Container.RegisterInstance<IEncryptionService>(encryption);
            Container.RegisterInstance<IPersistenceService>(persistence);
            Container.RegisterInstance<IFaviconService>(favicon);
            Container.RegisterInstance<ICertificateService>(cert);
            Container.RegisterInstance<ICertificateAuthenticationService>(certAuth);
            Container.RegisterInstance<IAutoUpdateService>(update);

            Container.RegisterInstance<IVaultItemService>(vaultItemService);
            Container.RegisterInstance<IAccountInfoService>(accountInfoService);
            // The vault is created as IVaultInternal but registered only as IVaultService. Only
            // the services built above receive the internal interface.
            Container.RegisterInstance<IVaultService>(vault);
            Container.RegisterInstance<ISearchService>(search);


            Container.RegisterInstance<ISettingsService>(settings);

            Container.RegisterInstance<IApiClientService>(crudNetwork);

            //we need to register Diagnostic service, otherwise it trys to construct AggregatingDiagnosticService and fails wirh NullReferenceException
            Container.RegisterInstance<IDiagnosticService>(diagnostic);

            //import service
            Container.RegisterInstance<IImportService>(importService);

            //experimental authService
            Container.RegisterInstance<ISrpAuthService>(srp);
            Container.RegisterInstance<ISyncService>(syncService);
            Container.RegisterInstance<IAuthenticationService>(authentication);

            Container.RegisterInstance<IBackupKitService>(backup);
            Container.RegisterInstance<IHivemindService>(hivemindService);

           
            #endregion
        }

        #region Inits

        /// <summary>
        /// A subclass can override this to supply a different configuration or build stream.
        /// </summary>
        protected virtual IAppConfiguration InitAppConfiguration()
        {
            return new AppConfiguration(true, BuildStream.Release);
        }

        protected virtual ICertificateAuthenticationService InitCertificateAuthenticationService(IAppConfiguration configuration, ILoggerService loggerService)
        {
            return new CertificateAuthenticationService(configuration: configuration, loggerService: loggerService);
        }

        protected virtual ILoggerService InitLoggerService(IAppConfiguration config, IStorageService storageService)
        {
            return new LoggerService(config, storageService);
        }

        protected virtual IStorageService InitStorageService()
        {
            return new StorageService();
        }

        protected virtual IPasswordService InitPasswordService(IPersistenceService persistence)
        {
            return new PasswordService(persistence);
        }

        protected virtual IPersistenceService InitPersistenceService(ILoggerService logger, IAppConfiguration appConfig)
        {
            return new PersistenceService(logger, appConfig);
        }

        protected virtual IVaultInternal InitVaultService(IPersistenceService persistence, IEncryptionService encryption,
            IVaultItemService vaultItem, IAccountInfoService accountInfo, IAppConfiguration appConfig, ISettingsService settingsService, ILoggerService logger)
        {
            return new VaultService(persistence, encryption, vaultItem, accountInfo, appConfig, settingsService, logger);
        }

        protected virtual ICryptoService InitCryptoService()
        {
            return new CryptoService();
        }

        /// <summary>
        /// CSV, Chrome and Firefox arrive in that order, matching the ImportService constructor.
        /// </summary>
        protected virtual IImportService InitImportService(IAppConfiguration config, ICSVImportService csvImport, IBrowserImportService chromeImport, IBrowserImportService firefoxImport)
        {
            return new ImportService(config, csvImport, chromeImport, firefoxImport);
        }

        protected virtual IBackupKitService InitBackupKitService()
        {
            return new BackupKitService();
        }

        protected virtual IQRCodeService InitQRCodeService()
        {
            return new QRCodeService();
        }

        protected virtual IHivemindService InitHivemindService(IApiClientService api, IAppConfiguration appConfig)
        {
            return new HivemindService(api, appConfig);
        }

        protected virtual INotificationService InitNotificationService(ISettingsService settings)
        {
            return new NotificationService(settings);
        }

        #endregion

        #region Import Services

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

        #endregion

    }
}
