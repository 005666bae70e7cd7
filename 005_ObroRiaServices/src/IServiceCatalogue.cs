using System;
using ObroRia.Services.Interfaces;

namespace ObroRia.Services
{
    /// <summary>
    /// Every service of the app, built once by the catalogue and handed to the view models.
    /// </summary>
    public interface IServiceCatalogue : IDisposable
    {
        IAchievementService AchievementService { get; }
        IAccountInfoService AccountInfoService { get; }
        IDiagnosticService DiagnosticService { get; }
        IApiClientService ApiClientService { get; }
        IAppConfiguration AppConfiguration { get; }
        IAuthenticationService AuthenticationService { get; }
        IAutoUpdateService AutoUpdateService { get; }
        ICertificateService CertificateService { get; }
        ICertificateAuthenticationService CertificateAuthenticationService { get; }
        ICreditCardService CreditCardService { get; }
        IEncryptionService EncryptionService { get; }
        IExportService ExportService { get; }
        IFaviconService FaviconService { get; }
        IHostResolverService HostResolverService { get; }
        IImportService ImportService { get; }
        ILoggerService LoggerService { get; }
        IOTPService OTPService { get; }
        IPasswordService PasswordService { get; }
        IPersistenceService PersistenceService { get; }
        IQRCodeService QRCodeService { get; }
        ISearchService SearchService { get; }
        ISettingsService SettingsService { get; }
        ISyncService SyncService { get; }
        IVaultItemInteractor VaultItemInteractor { get; }
        IVaultItemService VaultItemService { get; }
        IVaultService VaultService { get; }
        IBackupKitService BackupKitService { get; }
        IHivemindService HivemindService { get; }
        INotificationService NotificationService { get; }
        IBannerService BannerService { get; }
    }
}
