/*
 * Builds the view models that the app's windows and pages bind to, and wires each one to a shared
 * service catalogue and to one of nine navigation services. The constructor first creates the
 * catalogue. It then creates each navigation service for a named frame inside a window type and
 * configures it with a static table that maps a view model's full type name to the page type shown
 * for it. Nearly every property builds a fresh view model on each read, passing in the catalogue's
 * services and the matching navigation service. Only the client window view model and the two
 * password generator view models are built once, through thread-safe Lazy fields, and then reused.
 * Every property reads fields that the constructor assigns, so none of them is usable before
 * construction finishes.
 */
using GalaSoft.MvvmLight.Views;
using ObroRia.App.Pages.Client;
using ObroRia.App.Pages.Client.AddNewDevice;
using ObroRia.App.Pages.Client.Settings;
using ObroRia.App.Pages.Client.Settings.Import;
using ObroRia.App.Pages.Extension;
using ObroRia.App.Pages.Widget;
using ObroRia.App.Pages.Client.Login;
using ObroRia.App.Pages.Client.Export;
using ObroRia.App.Pages.Extension.VaultItemDetailPage;
using ObroRia.App.Services;
using ObroRia.App.Windows;
using ObroRia.Services;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Client.AddNewDevice;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Client.Settings;
using ObroRia.ViewModels.Client.Settings.Import;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Extension.VaultItemDetail;
using ObroRia.ViewModels.Report;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Widget;
using System;
using System.Collections.Generic;
using ObroRia.ViewModels.Onboarding;
using ObroRia.ViewModels.Popup;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.App.Pages.Client.Onboarding;
using ObroRia.ViewModels.Client.Achievements;
using ObroRia.ViewModels.Notifications;
using ObroRia.App.Pages.Client.ChangeEmail;
using ObroRia.ViewModels.Client.Settings.Export;
using ObroRia.App.Pages.Client.ChangePassword;
using ObroRia.ViewModels.Client.Login;

namespace ObroRia.App.ViewModel
{
    /// <summary>
    /// All state lives per locator instance: the catalogue, the nine navigation services and the
    /// three Lazy fields. Two locators would therefore hold separate navigation services and
    /// separate lazily built view models.
    /// </summary>
    internal class ViewModelLocator : IViewModelLocator
    {
        #region Properties
        /// <summary>
        /// The constructor assigns an AppServiceCatalogue here, and the private setter keeps the
        /// rest of the program from replacing it. Each view model property reads its services from
        /// this catalogue at the moment the property is read.
        /// </summary>
        public IServiceCatalogue Services { get; private set; }
        #endregion

        #region Client view models
        /// <summary>
        /// Created in the constructor with isThreadSafe set to true. The factory therefore runs at
        /// most once, even when two threads read ClientWindowViewModel at the same time for the
        /// first time.
        /// </summary>
        private Lazy<ClientWindowViewModel> lazyClientWindowViewModel;

        /// <summary>
        /// Every read returns the same instance once the Lazy has been evaluated. Bindings to this
        /// property share one ClientWindowViewModel, unlike the other window view models, which are
        /// rebuilt per read.
        /// </summary>
        public ClientWindowViewModel ClientWindowViewModel
        {
            get
            {
                return lazyClientWindowViewModel.Value;
            }
        }

        /// <summary>
        /// Returns a new MainWindowViewModel on every read, so two bindings get two independent
        /// instances. It is wired to the navigation service for MainFrame inside MainWindow.
        /// </summary>
        public MainWindowViewModel ExtensionWindowViewModel
        {
            get => new MainWindowViewModel(ExtensionMainNavigationService, Services.SearchService, Services.VaultService);
        }

        /// <summary>
        /// A new instance per read, wired to WidgetNavigationService. That service targets
        /// MainFrame inside WidgetWindow and uses WIDGET_NAVIGATION_ENTRIES.
        /// </summary>
        public WidgetWindowViewModel WidgetWindowViewModel
        {
            get => new WidgetWindowViewModel(WidgetNavigationService, Services.VaultService);
        }

        /// <summary>
        /// Receives only the API client service from this locator and no navigation service.
        /// </summary>
        public ReportWindowViewModel ReportWindowViewModel
        {
            get => new ReportWindowViewModel(Services.ApiClientService);
        }

        /// <summary>
        /// Wired to AddNewDeviceNavigationService, whose table holds only the three add-new-device
        /// pages. It is bound to MainFrame inside AddNewDeviceWindow.
        /// </summary>
        public AddNewDeviceWindowViewModel AddNewDeviceWindowViewModel
        {
            get => new AddNewDeviceWindowViewModel(AddNewDeviceNavigationService);
        }

        /// <summary>
        /// Wired to OnboardingNavigationService, the same service that the onboarding page view
        /// models below receive. Window and pages therefore navigate within one configured table.
        /// </summary>
        public OnboardingWindowViewModel OnboardingWindowViewModel
        {
            get => new OnboardingWindowViewModel(OnboardingNavigationService);
        }

        /// <summary>
        /// Uses ImportNavigationService, which is bound to MainFrame inside ImportWindow and
        /// configured with IMPORT_NAVIGATION_ENTRIES.
        /// </summary>
        public SettingsImportWindowViewModel SettingsImportWindowViewModel
        {
            get => new SettingsImportWindowViewModel(ImportNavigationService);
        }

        /// <summary>
        /// Uses ExportNavigationService, which is shared with the three export page view models
        /// below.
        /// </summary>
        public ExportWindowViewModel ExportWindowViewModel
        {
            get => new ExportWindowViewModel(ExportNavigationService);
        }
        #endregion

        #region Client page view models
        /// <summary>
        /// Onboarding page view models receive OnboardingNavigationService. Its table maps this
        /// type's full name to CreateAccountPage inside OnboardingWindow.
        /// </summary>
        public CreateAccountViewModel ClientCreateAccountViewModel
        {
            get => new CreateAccountViewModel(OnboardingNavigationService, Services.AuthenticationService, Services.VaultService, Services.PasswordService, Services.DiagnosticService, Services.AchievementService, Services.HivemindService, Services.AccountInfoService);
        }

        /// <summary>
        /// Gets the same onboarding navigation service as account creation, plus the
        /// authentication, vault and achievement services. No password service is passed here,
        /// unlike CreateAccountViewModel.
        /// </summary>
        public LoginViewModel ClientLoginViewModel
        {
            get => new LoginViewModel(OnboardingNavigationService, Services.AuthenticationService, Services.VaultService, Services.AchievementService, Services.DiagnosticService, Services.HivemindService);
        }
        public AddExtensionViewModel ClientAddExtensionViewModel
        {
            get => new AddExtensionViewModel(OnboardingNavigationService, Services.HivemindService);
        }
        public OnboardingSuccessViewModel ClientOnboardingSuccessViewModel
        {
            get => new OnboardingSuccessViewModel(OnboardingNavigationService, Services.HivemindService);
        }
        /// <summary>
        /// The import step of onboarding uses OnboardingNavigationService. The settings import view
        /// models further down use ImportNavigationService instead.
        /// </summary>
        public OnboardingImportViewModel ClientOnboardingImportViewModel
        {
            get => new OnboardingImportViewModel(OnboardingNavigationService, Services.ImportService, Services.HivemindService);
        }
        public OnboardingBackupKitViewModel ClientOnboardingBackupKitViewModel
        {
            get => new OnboardingBackupKitViewModel(OnboardingNavigationService, Services.BackupKitService, Services.AccountInfoService, Services.QRCodeService, Services.HivemindService);
        }

        /// <summary>
        /// The export flow's three page view models all share ExportNavigationService. Its table
        /// maps each of them to its export page inside ExportWindow.
        /// </summary>
        public ExportConfirmPasswordViewModel ClientExportConfirmPasswordViewModel
        {
            get => new ExportConfirmPasswordViewModel(ExportNavigationService, Services.AuthenticationService);
        }

        public ExportViewModel ClientExportViewModel
        {
            get => new ExportViewModel(ExportNavigationService, Services.ExportService, Services.LoggerService);
        }

        public ExportSuccessViewModel ClientExportSuccessViewModel
        {
            get => new ExportSuccessViewModel(ExportNavigationService);
        }

        /// <summary>
        /// The only onboarding view model here that also receives the persistence service.
        /// </summary>
        public LandingPageViewModel ClientLandingPageViewModel
        {
            get => new LandingPageViewModel(OnboardingNavigationService, Services.HivemindService, Services.PersistenceService);
        }

        /// <summary>
        /// Receives the encryption service alongside navigation, unlike the other device-pairing
        /// steps, which receive only navigation and the Hivemind service.
        /// </summary>
        public EnterNewDeviceKeyViewModel ClientEnterNewDeviceKeyViewModel
        {
            get => new EnterNewDeviceKeyViewModel(OnboardingNavigationService, Services.EncryptionService, Services.HivemindService);
        }

        public SelectDeviceViewModel ClientSelectDeviceViewModel
        {
            get => new SelectDeviceViewModel(OnboardingNavigationService, Services.HivemindService);
        }

        public NewDeviceKeyScanViewModel ClientNewDeviceKeyScanViewModel
        {
            get => new NewDeviceKeyScanViewModel(OnboardingNavigationService, Services.HivemindService);
        }

        public QRChompViewModel ClientQRChompViewModel
        {
            get => new QRChompViewModel(OnboardingNavigationService, Services.HivemindService);
        }

        /// <summary>
        /// Two distinct classes named AchievementViewModel exist, so both properties spell out the
        /// namespace. This one comes from ViewModels.Client and takes two services.
        /// </summary>
        public ViewModels.Client.AchievementViewModel ClientAchievementViewModel
        {
            get => new ViewModels.Client.AchievementViewModel(ClientNavigationService, Services.AchievementService);
        }

        /// <summary>
        /// This is the ViewModels.Client.Achievements class, which takes four arguments. It is a
        /// different type from the one returned by ClientAchievementViewModel.
        /// </summary>
        public ViewModels.Client.Achievements.AchievementViewModel ClientAchievementsListViewModel
        {
            get => new ViewModels.Client.Achievements.AchievementViewModel(ClientNavigationService, Services.AchievementService, Services.ApiClientService, Services.AccountInfoService);
        }

        /// <summary>
        /// Passes null where the client view models receive ClientNavigationService, so this view
        /// model gets no navigation service from the locator.
        /// </summary>
        public AchievementPlayerViewModel ClientAchievementPlayerViewModel
        {
            get => new AchievementPlayerViewModel(null, Services.AchievementService);
        }

        public ViewModels.Client.HomePageViewModel ClientHomePageViewModel
        {
            get => new ViewModels.Client.HomePageViewModel(ClientNavigationService, Services.VaultService, Services.AccountInfoService);
        }

        /// <summary>
        /// SoftLoginViewModel is the first entry in CLIENT_NAVIGATION_ENTRIES, where it maps to
        /// Pages.Client.Login.SoftLoginPage.
        /// </summary>
        public SoftLoginViewModel ClientSoftLoginViewModel
        {
            get => new SoftLoginViewModel(ClientNavigationService, Services.AccountInfoService, Services.EncryptionService, Services.AuthenticationService, Services.VaultService, Services.DiagnosticService);
        }

        public MenuViewModel ClientMenuViewModel
        {
            get => new MenuViewModel(ClientNavigationService, Services.SettingsService, Services.AchievementService, Services.AccountInfoService);
        }
        public SettingsMenuViewModel ClientSettingsMenuViewModel
        {
            get => new SettingsMenuViewModel(ClientNavigationService);
        }

        /// <summary>
        /// The client, extension, widget, popup and verification UnlockVaultViewModel types are
        /// separate classes. Their navigation keys are full type names, so each one stays distinct
        /// in the tables below.
        /// </summary>
        public ViewModels.Client.UnlockVaultViewModel ClientUnlockVaultViewModel
        {
            get => new ViewModels.Client.UnlockVaultViewModel(ClientNavigationService, Services.VaultService, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService, Services.DiagnosticService);
        }
        /// <summary>
        /// Receives the vault item interactor and the persistence service as well as
        /// ClientNavigationService. Its page is registered in the client table.
        /// </summary>
        public ViewModels.Client.VaultItemListViewModel ClientVaultItemListViewModel
        {
            get => new ViewModels.Client.VaultItemListViewModel(ClientNavigationService, Services.VaultItemInteractor, Services.FaviconService, Services.VaultService, Services.VaultItemService, Services.PersistenceService);
        }
        /// <summary>
        /// The change-password flow's three view models all use ClientNavigationService. Each one
        /// maps to its own page in CLIENT_NAVIGATION_ENTRIES.
        /// </summary>
        public ChangePasswordConfirmOldPasswordViewModel ClientConfirmOldPasswordViewModel
        {
            get => new ChangePasswordConfirmOldPasswordViewModel(ClientNavigationService, Services.AuthenticationService);
        }
        public ChangePasswordViewModel ClientChangePasswordViewModel
        {
            get => new ChangePasswordViewModel(ClientNavigationService, Services.AuthenticationService, Services.PasswordService, Services.AchievementService);
        }
        public ChangePasswordSuccessViewModel ClientChangePasswordSuccessViewModel
        {
            get => new ChangePasswordSuccessViewModel(ClientNavigationService);
        }

        /// <summary>
        /// Takes only the auto-update service. The extension update banner below is a separate type
        /// built the same way.
        /// </summary>
        public ViewModels.Client.UpdateBannerViewModel ClientUpdateBannerViewModel
        {
            get => new ViewModels.Client.UpdateBannerViewModel(Services.AutoUpdateService);
        }
        public ChangeEmailViewModel ClientChangeEmailViewModel
        {
            get => new ChangeEmailViewModel(ClientNavigationService, Services.AuthenticationService);
        }
        public AddNewDeviceLandingViewModel ClientAddNewDeviceLandingViewModel
        {
            get => new AddNewDeviceLandingViewModel(AddNewDeviceNavigationService);
        }
        public AddNewDeviceCameraViewModel ClientAddNewDeviceCameraViewModel
        {
            get => new AddNewDeviceCameraViewModel(AddNewDeviceNavigationService, Services.AccountInfoService);
        }
        public AddNewDeviceManualViewModel ClientAddNewDeviceManualViewModel
        {
            get => new AddNewDeviceManualViewModel(AddNewDeviceNavigationService, Services.AccountInfoService);
        }
        /// <summary>
        /// Client item detail view models receive ClientNavigationService. This login variant takes
        /// nine arguments, including OTP and host resolver services that the note and card variants
        /// do not get.
        /// </summary>
        public ViewModels.Client.VaultItemDetail.LoginItemDetailViewModel ClientLoginItemDetailViewModel
        {
            get => new ViewModels.Client.VaultItemDetail.LoginItemDetailViewModel(ClientNavigationService, Services.VaultService, Services.VaultItemService, Services.AuthenticationService, Services.PasswordService, Services.OTPService, Services.FaviconService, Services.HostResolverService, Services.ApiClientService);
        }
        public ViewModels.Client.VaultItemDetail.NoteItemDetailViewModel ClientNoteItemDetailViewModel
        {
            get => new ViewModels.Client.VaultItemDetail.NoteItemDetailViewModel(ClientNavigationService, Services.VaultService, Services.VaultItemService, Services.AuthenticationService, Services.AchievementService, Services.ApiClientService);
        }

        public ViewModels.Client.VaultItemDetail.CreditCardItemDetailViewModel ClientCreditCardItemDetailViewModel
        {
            get => new ViewModels.Client.VaultItemDetail.CreditCardItemDetailViewModel(ClientNavigationService, Services.VaultService, Services.VaultItemService, Services.AuthenticationService, Services.CreditCardService, Services.AchievementService, Services.ApiClientService);
        }
        public ViewModels.Client.VaultItemDetail.PartialItemDetailViewModel ClientPartialItemDetailViewModel
        {
            get => new ViewModels.Client.VaultItemDetail.PartialItemDetailViewModel(ClientNavigationService, Services.FaviconService, Services.VaultService, Services.ApiClientService);
        }
        /// <summary>
        /// Settings pages get ClientNavigationService. Import, however, runs in its own window with
        /// its own navigation service.
        /// </summary>
        public SettingsGeneralViewModel ClientSettingsGeneralViewModel
        {
            get => new SettingsGeneralViewModel(ClientNavigationService, Services.ImportService, Services.SettingsService);
        }
        public SettingsAccountViewModel ClientSettingsAccountViewModel
        {
            get => new SettingsAccountViewModel(ClientNavigationService, Services.AppConfiguration, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService);
        }
        public SettingsSecurityViewModel ClientSettingsSecurityViewModel
        {
            get => new SettingsSecurityViewModel(ClientNavigationService, Services.SettingsService);
        }
        /// <summary>
        /// Uses ImportNavigationService even though SettingsImportViewModel is also registered in
        /// ONBOARDING_NAVIGATION_ENTRIES. Which page table applies depends on the navigation
        /// service passed here.
        /// </summary>
        public SettingsImportViewModel ClientSettingsImportViewModel
        {
            get => new SettingsImportViewModel(ImportNavigationService, Services.ImportService, Services.VaultService, Services.VaultItemService, Services.AchievementService, Services.CreditCardService, Services.HivemindService);
        }

        /// <summary>
        /// The argument order differs from SettingsImportViewModel above: the Hivemind service
        /// comes before the credit card service here. Each order must match its own constructor.
        /// </summary>
        public SettingsImportCSVViewModel ClientSettingsImportCSVViewModel
        {
            get => new SettingsImportCSVViewModel(ImportNavigationService, Services.ImportService, Services.VaultService, Services.VaultItemService, Services.AchievementService, Services.HivemindService, Services.CreditCardService);
        }

        public SettingsImportSplashViewModel ClientSettingsImportSplashViewModel
        {
            get => new SettingsImportSplashViewModel(ImportNavigationService, Services.ImportService, Services.HivemindService);
        }

        /// <summary>
        /// The banner view models receive no navigation service, only the banner and API client
        /// services.
        /// </summary>
        public PromoBannerViewModel ClientPromoBannerViewModel
        {
            get => new PromoBannerViewModel(Services.BannerService, Services.ApiClientService);
        }

        public AchievementBannerViewModel ClientAchievementBannerViewModel
        {
            get => new AchievementBannerViewModel(Services.AchievementService, Services.BannerService, Services.ApiClientService);
        }

        /// <summary>
        /// Built from the achievement, Hivemind and account info services, with no navigation
        /// service.
        /// </summary>
        public SocialShareViewModel ClientSocialShareViewModel
        {
            get => new SocialShareViewModel(Services.AchievementService, Services.HivemindService, Services.AccountInfoService);
        }
        #endregion

        #region Extension page view models

        /// <summary>
        /// Always wired to ExtensionHomeNavigationService, even though WIDGET_NAVIGATION_ENTRIES
        /// also maps this same type. A widget page that resolves this view model through this
        /// property still gets the extension home service.
        /// </summary>
        public ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel ExtensionLoginItemDetailViewModel
        {
            get => new ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel(
                ExtensionHomeNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.FaviconService,
                Services.PasswordService,
                Services.OTPService);
        }

        public ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel ExtensionNoteItemDetailViewModel
        {
            get => new ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel(ExtensionHomeNavigationService, Services.VaultService, Services.VaultItemService);
        }

        public ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel ExtensionCreditCardItemDetailViewModel
        {
            get => new ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel(ExtensionHomeNavigationService, Services.VaultService, Services.VaultItemService, Services.CreditCardService);
        }

        public ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel ExtensionPartialItemDetailViewModel
        {
            get => new ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel(ExtensionHomeNavigationService, Services.FaviconService);
        }

        /// <summary>
        /// The only view model here that receives three navigation services: main, home and search.
        /// It can therefore act on MainFrame, HomeFrame and SearchFrame of MainWindow.
        /// </summary>
        public ViewModels.Extension.HomePageViewModel ExtensionHomePageViewModel
        {
            get => new ViewModels.Extension.HomePageViewModel(ExtensionMainNavigationService, ExtensionHomeNavigationService, ExtensionSearchNavigationService, Services.SearchService, Services.AccountInfoService, Services.VaultService);
        }

        /// <summary>
        /// Wired to the home navigation service, and listed in EXTENSION_HOME_NAVIGATION_ENTRIES.
        /// Its page is registered for the home and search frames, not the main frame.
        /// </summary>
        public ViewModels.Extension.MainPageViewModel ExtensionMainPageViewModel
        {
            get => new ViewModels.Extension.MainPageViewModel(
                ExtensionHomeNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService);
        }

        /// <summary>
        /// Receives no navigation service, only the vault, vault item and favicon services. The
        /// same holds for UpdateLoginViewModel below.
        /// </summary>
        public RememberLoginViewModel ExtensionRememberLoginViewModel
        {
            get => new RememberLoginViewModel(Services.VaultService, Services.VaultItemService, Services.FaviconService);
        }

        /// <summary>
        /// Uses ExtensionSearchNavigationService. That service shares
        /// EXTENSION_HOME_NAVIGATION_ENTRIES with the home service, so it can resolve the same
        /// detail pages, but inside SearchFrame.
        /// </summary>
        public SearchResultsViewModel ExtensionSearchResultsViewModel
        {
            get => new SearchResultsViewModel(
                ExtensionSearchNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService);
        }
        public UpdateLoginViewModel ExtensionUpdateLoginViewModel
        {
            get => new UpdateLoginViewModel(
                Services.VaultService,
                Services.VaultItemService,
                Services.FaviconService);
        }

        public ViewModels.Extension.VaultItemListViewModel ExtensionVaultItemListViewModel
        {
            get => new ViewModels.Extension.VaultItemListViewModel(
                ExtensionHomeNavigationService,
                Services.VaultService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService,
                Services.VaultItemService);
        }

        /// <summary>
        /// Uses ExtensionMainNavigationService, whose table maps this type to
        /// Pages.Extension.UnlockVaultPage.
        /// </summary>
        public ViewModels.Extension.UnlockVaultViewModel ExtensionUnlockVaultViewModel
        {
            get => new ViewModels.Extension.UnlockVaultViewModel(ExtensionMainNavigationService, Services.VaultService, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService, Services.DiagnosticService);
        }
        public ViewModels.Extension.UpdateBannerViewModel ExtensionUpdateBannerViewModel
        {
            get => new ViewModels.Extension.UpdateBannerViewModel(Services.AutoUpdateService);
        }

        /// <summary>
        /// Thread-safe Lazy, built in the constructor with ExtensionMainNavigationService. It is
        /// separate from the client generator field below.
        /// </summary>
        private Lazy<PasswordGeneratorViewModel> lazyExtensionPasswordGeneratorViewModel;

        /// <summary>
        /// Same PasswordGeneratorViewModel type as ClientPasswordGeneratorViewModel, but a
        /// different cached instance. That instance is wired to the extension main navigation
        /// service.
        /// </summary>
        public PasswordGeneratorViewModel ExtensionPasswordGeneratorViewModel
        {
            get
            {
                return lazyExtensionPasswordGeneratorViewModel.Value;
            }
        }

        /// <summary>
        /// Cached generator for the client window, created at most once per locator. It is wired to
        /// ClientNavigationService.
        /// </summary>
        private Lazy<PasswordGeneratorViewModel> lazyClientPasswordGeneratorViewModel;

        /// <summary>
        /// Repeated reads return one instance, so generator state set on the client page is still
        /// there on the next read of this property.
        /// </summary>
        public PasswordGeneratorViewModel ClientPasswordGeneratorViewModel
        {
            get
            {
                return lazyClientPasswordGeneratorViewModel.Value;
            }
        }
        #endregion

        #region Shared page view models

        /// <summary>
        /// Receives only the API client service.
        /// </summary>
        public OverlayViewModel OverlayViewModel
        {
            get => new OverlayViewModel(Services.ApiClientService);
        }

        /// <summary>
        /// Constructed with no arguments, so it takes nothing from the catalogue or the navigation
        /// services.
        /// </summary>
        public AchievementNotificationViewModel AchievementNotificationViewModel
        {
            get => new AchievementNotificationViewModel();
        }

        public MultiAchievementNotificationViewModel MultiAchievementNotificationViewModel
        {
            get => new MultiAchievementNotificationViewModel();
        }

        /// <summary>
        /// Receives the API client, vault and Hivemind services, with no navigation service.
        /// </summary>
        public ShareItemViewModel ShareItemViewModel
        {
            get => new ShareItemViewModel(Services.ApiClientService, Services.VaultService, Services.HivemindService);
        }
        #endregion

        #region Widget page view models
        /// <summary>
        /// This constructor takes VaultService first and the navigation service second, unlike the
        /// other main page view models, whose first argument is navigation.
        /// </summary>
        public ViewModels.Widget.MainPageViewModel WidgetMainPageViewModel
        {
            get => new ViewModels.Widget.MainPageViewModel(Services.VaultService,
                WidgetNavigationService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService,
                Services.VaultItemService);
        }
        /// <summary>
        /// Uses WidgetNavigationService, whose table maps this type to
        /// Pages.Widget.UnlockVaultPage.
        /// </summary>
        public ViewModels.Widget.UnlockVaultViewModel WidgetUnlockVaultViewModel
        {
            get => new ViewModels.Widget.UnlockVaultViewModel(WidgetNavigationService, Services.VaultService, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService, Services.DiagnosticService);
        }

        /// <summary>
        /// The first argument is null, where the other unlock view models receive a navigation
        /// service.
        /// </summary>
        public ViewModels.Popup.UnlockVaultViewModel PopupUnlockVaultViewModel
        {
            get => new ViewModels.Popup.UnlockVaultViewModel(null, Services.VaultService, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService, Services.DiagnosticService);
        }

        /// <summary>
        /// Each popup property returns a new instance per read. Only the delete and save-changes
        /// popups take the favicon service.
        /// </summary>
        public ConfirmDeleteViewModel PopupConfirmDeleteViewModel
        {
            get => new ConfirmDeleteViewModel(Services.FaviconService);
        }

        public ConfirmMultiDeleteViewModel PopupConfirmMultiDeleteViewModel
        {
            get => new ConfirmMultiDeleteViewModel();
        }

        public SaveChangesViewModel PopupSaveChangesViewModel
        {
            get => new SaveChangesViewModel(Services.FaviconService);
        }
        #endregion
        /// <summary>
        /// Receives five catalogue services and no navigation service.
        /// </summary>
        public SyncFooterViewModel SyncFooterViewModel
        {
            get => new SyncFooterViewModel(Services.SyncService, Services.AccountInfoService, Services.ApiClientService, Services.AchievementService, Services.BannerService);
        }
        /// <summary>
        /// Built from VaultService alone.
        /// </summary>
        public VerificationWindowViewModel VerificationWindowViewModel
        {
            get => new VerificationWindowViewModel(Services.VaultService);
        }

        public ViewModels.Verification.VerificationCodeViewModel VerificationCodeViewModel
        {
            get => new ViewModels.Verification.VerificationCodeViewModel();
        }
        /// <summary>
        /// Unlike the client, extension, widget and popup unlock view models, this constructor has
        /// no navigation parameter at all.
        /// </summary>
        public ViewModels.Verification.UnlockVaultViewModel VerificationUnlockVaultViewModel
        {
            get => new ViewModels.Verification.UnlockVaultViewModel(Services.VaultService, Services.AccountInfoService, Services.AuthenticationService, Services.ApiClientService, Services.DiagnosticService);
        }
        #region QR Scanner Windows View Models
        /// <summary>
        /// Built from the OTP and vault services, with a new instance per read.
        /// </summary>
        public ViewModels.Windows.QRScanWindowViewModel WindowQRScanWindowViewModel
        {
            get => new ViewModels.Windows.QRScanWindowViewModel(Services.OTPService, Services.VaultService);
        }
        #endregion

        #region NavigationServices
        /// <summary>
        /// Each navigation service is assigned once in the constructor. The view model getters read
        /// these properties on every call, so they must not be read before construction.
        /// </summary>
        private NavigationService ClientNavigationService { get; set; }
        private NavigationService ExtensionMainNavigationService { get; set; }
        /// <summary>
        /// The home and search services are configured with the same table. They differ only in the
        /// frame name passed at construction.
        /// </summary>
        private NavigationService ExtensionHomeNavigationService { get; set; }
        private NavigationService ExtensionSearchNavigationService { get; set; }
        private NavigationService WidgetNavigationService { get; set; }
        private NavigationService AddNewDeviceNavigationService { get; set; }
        private NavigationService OnboardingNavigationService { get; set; }
        private NavigationService ImportNavigationService { get; set; }
        private NavigationService ExportNavigationService { get; set; }
        #endregion

        /// <summary>
        /// Keys are Type.FullName strings, so classes with the same short name in different
        /// namespaces never collide within or across tables. For example,
        /// Client.UnlockVaultViewModel and Extension.UnlockVaultViewModel produce two different
        /// keys.
        /// </summary>
        private static List<(string ViewModel, Type ViewType)> ONBOARDING_NAVIGATION_ENTRIES =
        new List<(string ViewModel, Type ViewType)>()
        {
            (typeof(LandingPageViewModel).FullName, typeof(LandingPage)),
            (typeof(SelectDeviceViewModel).FullName, typeof(SelectDevicePage)),
            (typeof(NewDeviceKeyScanViewModel).FullName, typeof(NewDeviceKeyScanPage)),
            (typeof(QRChompViewModel).FullName, typeof(QRChompPage)),
            (typeof(EnterNewDeviceKeyViewModel).FullName, typeof(EnterNewDeviceKeyPage)),
            (typeof(LoginViewModel).FullName, typeof(LoginPage)),
            (typeof(CreateAccountViewModel).FullName, typeof(CreateAccountPage)),
            (typeof(OnboardingBackupKitViewModel).FullName, typeof(OnboardingBackupKit)),
            (typeof(OnboardingImportViewModel).FullName, typeof(OnboardingImport)),
            (typeof(AddExtensionViewModel).FullName, typeof(OnboardingExtension)),
            (typeof(OnboardingSuccessViewModel).FullName, typeof(OnboardingSuccess)),
            (typeof(SettingsImportCSVViewModel).FullName, typeof(SettingsImportCSVPage)),
            (typeof(SettingsImportViewModel).FullName, typeof(SettingsImportPage)),
        };

        /// <summary>
        /// This table uses reference Tuple entries, while the onboarding, device, import and export
        /// tables use named value tuples. Configure is called with both list types.
        /// </summary>
        private static List<Tuple<string, Type>> CLIENT_NAVIGATION_ENTRIES =
        new List<Tuple<string, Type>>()
        {
            Tuple.Create(typeof(SoftLoginViewModel).FullName, typeof(Pages.Client.Login.SoftLoginPage)),
            Tuple.Create(typeof(ViewModels.Client.UnlockVaultViewModel).FullName, typeof(Pages.Client.UnlockVaultPage)),
            Tuple.Create(typeof(ViewModels.Client.VaultItemListViewModel).FullName, typeof(Pages.Client.VaultItemListPage)),
            Tuple.Create(typeof(MenuViewModel).FullName, typeof(MenuPage)),
            Tuple.Create(typeof(ViewModels.Client.HomePageViewModel).FullName, typeof(Pages.Client.HomePage)),
            Tuple.Create(typeof(ChangePasswordConfirmOldPasswordViewModel).FullName, typeof(ConfirmOldPasswordPage)),
            Tuple.Create(typeof(ChangePasswordViewModel).FullName, typeof(ChangePasswordPage)),
            Tuple.Create(typeof(ChangePasswordSuccessViewModel).FullName, typeof(ChangePasswordSuccessPage)),
            Tuple.Create(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Client.PasswordGeneratorPage)),
            Tuple.Create(typeof(ChangeEmailViewModel).FullName, typeof(ChangeEmailPage)),
        };

        /// <summary>
        /// Configures the main frame of MainWindow with only three pages: unlock, home and password
        /// generator.
        /// </summary>
        private static List<Tuple<string, Type>> EXTENSION_MAIN_NAVIGATION_ENTRIES =
        new List<Tuple<string, Type>>()
        {
            Tuple.Create(typeof(ViewModels.Extension.UnlockVaultViewModel).FullName, typeof(Pages.Extension.UnlockVaultPage)),
            Tuple.Create(typeof(ViewModels.Extension.HomePageViewModel).FullName, typeof(Pages.Extension.HomePage)),
            Tuple.Create(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Extension.PasswordGeneratorPage))
        };

        /// <summary>
        /// Configures both ExtensionHomeNavigationService and ExtensionSearchNavigationService, so
        /// any change here affects the home frame and the search frame alike.
        /// </summary>
        private static List<Tuple<string, Type>> EXTENSION_HOME_NAVIGATION_ENTRIES =
        new List<Tuple<string, Type>>()
        {
            Tuple.Create(typeof(ViewModels.Extension.MainPageViewModel).FullName, typeof(Pages.Extension.MainPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemListViewModel).FullName, typeof(Pages.Extension.VaultItemListPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel).FullName, typeof(LoginItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel).FullName, typeof(NoteItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel).FullName, typeof(CreditCardItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.PartialItemDetailPage)),
            Tuple.Create(typeof(SearchResultsViewModel).FullName, typeof(SearchResultsPage)),
        };

        /// <summary>
        /// Reuses the extension detail view model types and Pages.Extension.PasswordGeneratorPage.
        /// The widget window shows the extension's detail and generator pages under the same keys.
        /// </summary>
        private static List<Tuple<string, Type>> WIDGET_NAVIGATION_ENTRIES =
        new List<Tuple<string, Type>>()
        {
            Tuple.Create(typeof(ViewModels.Widget.MainPageViewModel).FullName, typeof(WidgetMainPage)),
            Tuple.Create(typeof(ViewModels.Widget.UnlockVaultViewModel).FullName, typeof(Pages.Widget.UnlockVaultPage)),
            Tuple.Create(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Extension.PasswordGeneratorPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel).FullName, typeof(LoginItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel).FullName, typeof(NoteItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel).FullName, typeof(CreditCardItemDetailPage)),
            Tuple.Create(typeof(ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.PartialItemDetailPage)),
        };

        /// <summary>
        /// Configures AddNewDeviceNavigationService with the landing, camera and manual entry
        /// pages.
        /// </summary>
        private static List<(string ViewModel, Type ViewType)> ADD_NEW_DEVICE_NAVIGATION_ENTRIES =
        new List<(string ViewModel, Type ViewType)>()
        {
            (typeof(AddNewDeviceLandingViewModel).FullName, typeof(NewDeviceLandingPage)),
            (typeof(AddNewDeviceCameraViewModel).FullName, typeof(NewDeviceCameraPage)),
            (typeof(AddNewDeviceManualViewModel).FullName, typeof(NewDeviceManualPage))
        };

        /// <summary>
        /// Lists the same two settings import view models as the onboarding table, plus the splash
        /// page, which appears only here.
        /// </summary>
        private static List<(string ViewModel, Type ViewType)> IMPORT_NAVIGATION_ENTRIES =
        new List<(string ViewModel, Type ViewType)>()
        {
            (typeof(SettingsImportCSVViewModel).FullName, typeof(SettingsImportCSVPage)),
            (typeof(SettingsImportViewModel).FullName, typeof(SettingsImportPage)),
            (typeof(SettingsImportSplashViewModel).FullName, typeof(SettingsImportSplashPage)),
        };

        /// <summary>
        /// Configures ExportNavigationService with the export, confirm-password and success pages.
        /// </summary>
        private static List<(string ViewModel, Type ViewType)> EXPORT_NAVIGATION_ENTRIES =
        new List<(string ViewModel, Type ViewType)>()
        {
            (typeof(ExportViewModel).FullName, typeof(ExportPage)),
            (typeof(ExportConfirmPasswordViewModel).FullName, typeof(ExportConfirmPasswordPage)),
            (typeof(ExportSuccessViewModel).FullName, typeof(ExportSuccessPage)),
        };

        /// <summary>
        /// The order matters only in that Services and every navigation service are assigned before
        /// any Lazy is first evaluated. The Lazy factories read them at first access, not here.
        /// </summary>
        public ViewModelLocator()
        {
            // Assigned first so that the catalogue exists before any view model property or Lazy
            // factory can read from it.
            Services = new AppServiceCatalogue();
            // Each navigation service pairs a frame name with a window type. Here that is
            // MainFrame inside ClientWindow.
            ClientNavigationService = new NavigationService("MainFrame", typeof(ClientWindow));
            ClientNavigationService.Configure(CLIENT_NAVIGATION_ENTRIES);
            ExtensionMainNavigationService = new NavigationService("MainFrame", typeof(MainWindow));
            ExtensionMainNavigationService.Configure(EXTENSION_MAIN_NAVIGATION_ENTRIES);
            // Three services target MainWindow and differ only by frame name: MainFrame, HomeFrame
            // and SearchFrame.
            ExtensionHomeNavigationService = new NavigationService("HomeFrame", typeof(MainWindow));
            ExtensionHomeNavigationService.Configure(EXTENSION_HOME_NAVIGATION_ENTRIES);
            ExtensionSearchNavigationService = new NavigationService("SearchFrame", typeof(MainWindow));
            // Deliberately passes the home table again, so the search frame can resolve every page
            // that the home frame can.
            ExtensionSearchNavigationService.Configure(EXTENSION_HOME_NAVIGATION_ENTRIES);
            WidgetNavigationService = new NavigationService("MainFrame", typeof(WidgetWindow));
            WidgetNavigationService.Configure(WIDGET_NAVIGATION_ENTRIES);
            AddNewDeviceNavigationService = new NavigationService("MainFrame", typeof(AddNewDeviceWindow));
            AddNewDeviceNavigationService.Configure(ADD_NEW_DEVICE_NAVIGATION_ENTRIES);
            // Onboarding, import and export each use MainFrame, but each in its own window type.
            OnboardingNavigationService = new NavigationService("MainFrame", typeof(OnboardingWindow));
            OnboardingNavigationService.Configure(ONBOARDING_NAVIGATION_ENTRIES);
            ImportNavigationService = new NavigationService("MainFrame", typeof(ImportWindow));
            ImportNavigationService.Configure(IMPORT_NAVIGATION_ENTRIES);
            ExportNavigationService = new NavigationService("MainFrame", typeof(ExportWindow));
            ExportNavigationService.Configure(EXPORT_NAVIGATION_ENTRIES);
            // The lambda reads ClientNavigationService and Services when the Lazy is first
            // evaluated. Both are assigned above, and their private setters are not called again
            // in this class, so the factory sees these same values.
            lazyClientWindowViewModel = new Lazy<ClientWindowViewModel>(() => new ClientWindowViewModel(ClientNavigationService, Services.VaultService, Services.AuthenticationService, Services.AccountInfoService, Services.AutoUpdateService, Services.LoggerService), true);
            // The two generator factories differ only in their first argument:
            // ClientNavigationService here and ExtensionMainNavigationService on the next line.
            lazyClientPasswordGeneratorViewModel = new Lazy<PasswordGeneratorViewModel>(() => new PasswordGeneratorViewModel(ClientNavigationService, Services.PasswordService, Services.VaultService, Services.HostResolverService, Services.VaultItemService), true);
            // Also built with isThreadSafe true, so concurrent first reads of
            // ExtensionPasswordGeneratorViewModel create a single instance.
            lazyExtensionPasswordGeneratorViewModel = new Lazy<PasswordGeneratorViewModel>(() => new PasswordGeneratorViewModel(ExtensionMainNavigationService, Services.PasswordService, Services.VaultService, Services.HostResolverService, Services.VaultItemService), true);
        }
    }
}
