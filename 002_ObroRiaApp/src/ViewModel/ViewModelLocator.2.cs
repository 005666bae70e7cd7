/*
 * Builds and hands out the view models the app binds to, wiring each one to a shared service
 * catalogue and to the navigation service of the window it belongs to. The constructor creates one
 * AppServiceCatalogue and eight navigation services. Each navigation service is tied to a frame
 * name and a window type, and is configured with a static table that maps a view model's full type
 * name to the page type shown for it. Most properties then construct a fresh view model on every
 * read, passing the navigation service and catalogue services it needs. Three are held in Lazy
 * fields, so one instance per locator is reused. View models handed the same navigation service
 * share that one object.
 */
using System;
using System.Collections.Generic;
using ObroRia.App.Pages.Client;
using ObroRia.App.Pages.Client.AddNewDevice;
using ObroRia.App.Pages.Client.ChangeEmail;
using ObroRia.App.Pages.Client.ChangePassword;
using ObroRia.App.Pages.Client.Login;
using ObroRia.App.Pages.Client.Onboarding;
using ObroRia.App.Pages.Client.Settings.Import;
using ObroRia.App.Pages.Extension;
using ObroRia.App.Pages.Widget;
using ObroRia.App.Services;
using ObroRia.App.Windows;
using ObroRia.Services;
using ObroRia.ViewModels;
using ObroRia.ViewModels.Client;
using ObroRia.ViewModels.Client.AddNewDevice;
using ObroRia.ViewModels.Client.Login;
using ObroRia.ViewModels.Client.Onboarding;
using ObroRia.ViewModels.Client.Settings;
using ObroRia.ViewModels.Client.Settings.Import;
using ObroRia.ViewModels.Client.VaultItemDetail;
using ObroRia.ViewModels.Extension;
using ObroRia.ViewModels.Notifications;
using ObroRia.ViewModels.Onboarding;
using ObroRia.ViewModels.Report;
using ObroRia.ViewModels.Shared;
using ObroRia.ViewModels.Widget;

namespace ObroRia.App.ViewModel
{
    /// <summary>
    /// This class contains references to all the view models in the
    /// application and provides an entry point for the bindings.
    /// </summary>
    internal class ViewModelLocator : IViewModelLocator
    {
        /// <summary>
        /// The catalogue that every view model property and Lazy factory draws its dependencies
        /// from. It is assigned only in the constructor, so all view models from one locator read
        /// from the same catalogue object.
        /// </summary>
        public IServiceCatalogue Services { get; private set; }

        /// <summary>
        /// Route table for the onboarding window. Keys are FullName, the namespace-qualified type
        /// name, so view models that share a simple name in different namespaces get distinct keys.
        /// The two settings-import entries also appear in IMPORT_NAVIGATION_ENTRIES, so those pages
        /// are routable in either window's frame.
        /// </summary>
        private static List<(string ViewModelKey, Type ViewType)> ONBOARDING_NAVIGATION_ENTRIES =
            new List<(string ViewModelKey, Type ViewType)>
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
                (typeof(SettingsImportViewModel).FullName, typeof(SettingsImportPage))
            };

        /// <summary>
        /// Route table for the client window, written with Tuple&lt;string, Type&gt; rather than
        /// the named value tuples of the onboarding table; Configure is called with both shapes.
        /// UnlockVault, VaultItemList and HomePage are spelled out in full because the Client and
        /// Extension namespaces are both imported and both hold these simple names, which would
        /// otherwise be ambiguous.
        /// </summary>
        private static List<Tuple<string, Type>> CLIENT_NAVIGATION_ENTRIES = new List<Tuple<string, Type>>
        {
            new Tuple<string, Type>(typeof(SoftLoginViewModel).FullName, typeof(SoftLoginPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Client.UnlockVaultViewModel).FullName, typeof(Pages.Client.UnlockVaultPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Client.VaultItemListViewModel).FullName, typeof(Pages.Client.VaultItemListPage)),
            new Tuple<string, Type>(typeof(MenuViewModel).FullName, typeof(MenuPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Client.HomePageViewModel).FullName, typeof(Pages.Client.HomePage)),
            new Tuple<string, Type>(typeof(ChangePasswordConfirmOldPasswordViewModel).FullName, typeof(ConfirmOldPasswordPage)),
            new Tuple<string, Type>(typeof(ChangePasswordViewModel).FullName, typeof(ChangePasswordPage)),
            new Tuple<string, Type>(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Client.PasswordGeneratorPage)),
            new Tuple<string, Type>(typeof(ChangeEmailViewModel).FullName, typeof(ChangeEmailPage))
        };

        /// <summary>
        /// Routes for the extension window's MainFrame. PasswordGeneratorViewModel is keyed in the
        /// client table too, but here it maps to the extension's page. So the page picked for a key
        /// depends on which navigation service is asked, not on the key alone.
        /// </summary>
        private static List<Tuple<string, Type>> EXTENSION_MAIN_NAVIGATION_ENTRIES = new List<Tuple<string, Type>>
        {
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.UnlockVaultViewModel).FullName, typeof(Pages.Extension.UnlockVaultPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.HomePageViewModel).FullName, typeof(Pages.Extension.HomePage)),
            new Tuple<string, Type>(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Extension.PasswordGeneratorPage))
        };

        /// <summary>
        /// One list serves two frames of the extension window: the constructor configures both the
        /// HomeFrame and the SearchFrame services from it. An entry added here becomes routable in
        /// both frames.
        /// </summary>
        private static List<Tuple<string, Type>> EXTENSION_HOME_NAVIGATION_ENTRIES = new List<Tuple<string, Type>>
        {
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.MainPageViewModel).FullName, typeof(MainPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemListViewModel).FullName, typeof(Pages.Extension.VaultItemListPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.LoginItemDetailPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.NoteItemDetailPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.CreditCardItemDetailPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.PartialItemDetailPage)),
            new Tuple<string, Type>(typeof(SearchResultsViewModel).FullName, typeof(SearchResultsPage)),
        };

        /// <summary>
        /// Routes for the widget window. MainPage and UnlockVault have widget-specific pages. The
        /// password generator and the three item detail entries reuse page types from the extension
        /// namespace.
        /// </summary>
        private static List<Tuple<string, Type>> WIDGET_NAVIGATION_ENTRIES = new List<Tuple<string, Type>>
        {
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Widget.MainPageViewModel).FullName, typeof(WidgetMainPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Widget.UnlockVaultViewModel).FullName, typeof(Pages.Widget.UnlockVaultPage)),
            new Tuple<string, Type>(typeof(PasswordGeneratorViewModel).FullName, typeof(Pages.Extension.PasswordGeneratorPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.LoginItemDetailPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.NoteItemDetailPage)),
            new Tuple<string, Type>(typeof(ObroRia.ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel).FullName, typeof(Pages.Extension.VaultItemDetailPage.CreditCardItemDetailPage))
        };

        /// <summary>
        /// Routes for the add-new-device window: landing, camera and manual entry.
        /// </summary>
        private static List<(string ViewModelKey, Type ViewType)> ADD_NEW_DEVICE_NAVIGATION_ENTRIES =
            new List<(string ViewModelKey, Type ViewType)>
            {
                (typeof(AddNewDeviceLandingViewModel).FullName, typeof(NewDeviceLandingPage)),
                (typeof(AddNewDeviceCameraViewModel).FullName, typeof(NewDeviceCameraPage)),
                (typeof(AddNewDeviceManualViewModel).FullName, typeof(NewDeviceManualPage)),
            };

        /// <summary>
        /// Routes for the import window. The CSV and main import entries duplicate those in the
        /// onboarding table; the splash entry exists only here.
        /// </summary>
        private static List<(string ViewModelKey, Type ViewType)> IMPORT_NAVIGATION_ENTRIES =
            new List<(string ViewModelKey, Type ViewType)>
            {
                (typeof(SettingsImportCSVViewModel).FullName, typeof(SettingsImportCSVPage)),
                (typeof(SettingsImportViewModel).FullName, typeof(SettingsImportPage)),
                (typeof(SettingsImportSplashViewModel).FullName, typeof(SettingsImportSplashPage))
            };

        /// <summary>
        /// Each navigation service is built in the constructor and never reassigned in this class;
        /// the null initializers hold only until then. Every view model property that passes the
        /// same service hands out that one shared instance.
        /// </summary>
        private NavigationService ClientNavigationService { get; set; } = null;
        private NavigationService ExtensionMainNavigationService { get; set; } = null;
        private NavigationService ExtensionHomeNavigationService { get; set; } = null;
        /// <summary>
        /// Reads the extension window's SearchFrame. It uses the same route table as the home
        /// service and is passed to the extension home page and search results view models.
        /// </summary>
        private NavigationService ExtensionSearchNavigationService { get; set; } = null;
        private NavigationService WidgetNavigationService { get; set; } = null;
        private NavigationService AddNewDeviceNavigationService { get; set; } = null;
        private NavigationService OnboardingNavigationService { get; set; } = null;
        private NavigationService ImportNavigationService { get; set; } = null;

        /// <summary>
        /// These Lazy holders keep a single instance per locator, unlike the other properties,
        /// which construct a new object on every read. Their factories run on first access, under
        /// Lazy's default thread-safe mode. They read the navigation services and catalogue at that
        /// moment, not when the Lazy is built.
        /// </summary>
        private Lazy<ClientWindowViewModel> lazyClientWindowViewModel;
        public ClientWindowViewModel ClientWindowViewModel => lazyClientWindowViewModel.Value;
        private Lazy<PasswordGeneratorViewModel> lazyClientPasswordGeneratorViewModel;
        /// <summary>
        /// Same type as the client generator, but a separate instance bound to the extension's main
        /// navigation service. The client and the extension therefore each keep their own
        /// generator.
        /// </summary>
        private Lazy<PasswordGeneratorViewModel> lazyExtensionPasswordGeneratorViewModel;

        /// <summary>
        /// Initializes a new instance of the ViewModelLocator class.
        /// </summary>
        public ViewModelLocator()
        {
            // The single catalogue for this locator; every property and Lazy factory below reaches
            // its services through it.
            Services = new AppServiceCatalogue();
            // In these new-expressions, Services names the ObroRia.App.Services namespace, not the
            // property above, because a type is expected there. Each service pairs a frame name
            // with the window type holding that frame. Each is configured with its route table
            // immediately after it is built, before any view model can receive it.
            ClientNavigationService = new Services.NavigationService("MainFrame", typeof(ClientWindow));
            ClientNavigationService.Configure(CLIENT_NAVIGATION_ENTRIES);
            ExtensionMainNavigationService = new Services.NavigationService("MainFrame", typeof(MainWindow));
            ExtensionMainNavigationService.Configure(EXTENSION_MAIN_NAVIGATION_ENTRIES);
            // HomeFrame and SearchFrame are two frames inside the same MainWindow. Each gets its
            // own navigation service, configured from the same home route table.
            ExtensionHomeNavigationService = new Services.NavigationService("HomeFrame", typeof(MainWindow));
            ExtensionHomeNavigationService.Configure(EXTENSION_HOME_NAVIGATION_ENTRIES);
            ExtensionSearchNavigationService = new Services.NavigationService("SearchFrame", typeof(MainWindow));
            ExtensionSearchNavigationService.Configure(EXTENSION_HOME_NAVIGATION_ENTRIES);

            WidgetNavigationService = new Services.NavigationService("MainFrame", typeof(WidgetWindow));
            WidgetNavigationService.Configure(WIDGET_NAVIGATION_ENTRIES);
            AddNewDeviceNavigationService = new Services.NavigationService("MainFrame", typeof(AddNewDeviceWindow));
            AddNewDeviceNavigationService.Configure(ADD_NEW_DEVICE_NAVIGATION_ENTRIES);
            OnboardingNavigationService = new Services.NavigationService("MainFrame", typeof(OnboardingWindow));
            OnboardingNavigationService.Configure(ONBOARDING_NAVIGATION_ENTRIES);

            // The import window gets its own service, even though its CSV and main import keys are
            // also routed by the onboarding service.
            ImportNavigationService = new Services.NavigationService("MainFrame", typeof(ImportWindow));
            ImportNavigationService.Configure(IMPORT_NAVIGATION_ENTRIES);

            // The client window view model takes the client navigation service plus the vault,
            // authentication, account info, auto-update and logger services. Because it is Lazy,
            // every read of ClientWindowViewModel returns this one instance.
            lazyClientWindowViewModel = new Lazy<ClientWindowViewModel>(() => new ClientWindowViewModel(ClientNavigationService, Services.VaultService, Services.AuthenticationService, Services.AccountInfoService, Services.AutoUpdateService, Services.LoggerService));
            lazyClientPasswordGeneratorViewModel = new Lazy<PasswordGeneratorViewModel>(() => new PasswordGeneratorViewModel(ClientNavigationService, Services.PasswordService));
            lazyExtensionPasswordGeneratorViewModel = new Lazy<PasswordGeneratorViewModel>(() => new PasswordGeneratorViewModel(ExtensionMainNavigationService, Services.PasswordService));
        }

        #region Windows
        /// <summary>
        /// Unlike ClientWindowViewModel, the extension, widget, report, add-device, onboarding and
        /// import window view models are rebuilt on every read. Two bindings to the same property
        /// therefore get two separate instances.
        /// </summary>
        public MainWindowViewModel ExtensionWindowViewModel =>
            new MainWindowViewModel(
                ExtensionMainNavigationService,
                Services.SearchService,
                Services.VaultService);

        public WidgetWindowViewModel WidgetWindowViewModel =>
            new WidgetWindowViewModel(
                WidgetNavigationService,
                Services.VaultService);
        /// <summary>
        /// Receives null where the other window view models receive a navigation service, and takes
        /// the API client service.
        /// </summary>
        public ReportWindowViewModel ReportWindowViewModel =>
            new ReportWindowViewModel(
                null,
                Services.ApiClientService);


        /// <summary>
        /// This and the next two window view models take nothing but their own window's navigation
        /// service.
        /// </summary>
        public AddNewDeviceWindowViewModel AddNewDeviceWindowViewModel =>
            new AddNewDeviceWindowViewModel(
                AddNewDeviceNavigationService);

        public OnboardingWindowViewModel OnboardingWindowViewModel =>
            new OnboardingWindowViewModel(
                OnboardingNavigationService);

        public SettingsImportWindowViewModel SettingsImportWindowViewModel =>
            new SettingsImportWindowViewModel(
                ImportNavigationService);


        // Client Things
        public CreateAccountViewModel ClientCreateAccountViewModel =>
            new CreateAccountViewModel(
                OnboardingNavigationService, 
                Services.AuthenticationService, 
                Services.VaultService,
                Services.PasswordService,
                Services.DiagnosticService,
                Services.AchievementService,
                Services.HivemindService);
        /// <summary>
        /// Login, like account creation above, uses the onboarding navigation service because its
        /// page is routed in the onboarding table. Every onboarding view model from account
        /// creation through QRChomp also receives the Hivemind service. Arguments are positional:
        /// here achievement comes before diagnostic, the reverse of account creation's order.
        /// </summary>
        public LoginViewModel ClientLoginViewModel =>
           new LoginViewModel(
                OnboardingNavigationService, 
                Services.AuthenticationService, 
                Services.VaultService,
                Services.AchievementService,
                Services.DiagnosticService,
                Services.HivemindService);
        /// <summary>
        /// Backs the OnboardingExtension page in the onboarding table, so it navigates with the
        /// onboarding service.
        /// </summary>
        public AddExtensionViewModel ClientAddExtensionViewModel =>
            new AddExtensionViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        public OnboardingSuccessViewModel ClientOnboardingSuccessViewModel =>
            new OnboardingSuccessViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        public OnboardingImportViewModel ClientOnboardingImportViewModel => 
            new OnboardingImportViewModel(
                OnboardingNavigationService,
                Services.ImportService,
                Services.HivemindService);
        /// <summary>
        /// Takes account info and QR code services alongside the backup kit service.
        /// </summary>
        public OnboardingBackupKitViewModel ClientOnboardingBackupKitViewModel =>
            new OnboardingBackupKitViewModel(
                OnboardingNavigationService,
                Services.BackupKitService,
                Services.AccountInfoService,
                Services.QRCodeService,
                Services.HivemindService);
        public LandingPageViewModel ClientLandingPageViewModel =>
            new LandingPageViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        /// <summary>
        /// The only onboarding view model given the encryption service.
        /// </summary>
        public EnterNewDeviceKeyViewModel ClientEnterNewDeviceKeyViewModel =>
            new EnterNewDeviceKeyViewModel(
                OnboardingNavigationService,
                Services.EncryptionService,
                Services.HivemindService);
        public SelectDeviceViewModel ClientSelectDeviceViewModel =>
            new SelectDeviceViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        public NewDeviceKeyScanViewModel ClientNewDeviceKeyScanViewModel =>
            new NewDeviceKeyScanViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        public QRChompViewModel ClientQRChompViewModel =>
            new QRChompViewModel(
                OnboardingNavigationService,
                Services.HivemindService);
        /// <summary>
        /// Two different types are named AchievementViewModel. This one resolves through the
        /// imported namespaces; the next is qualified with Client.Achievements. Both get the client
        /// navigation service and the achievement service.
        /// </summary>
        public AchievementViewModel ClientAchievementViewModel => 
            new AchievementViewModel(
                ClientNavigationService,
                Services.AchievementService);
        public ObroRia.ViewModels.Client.Achievements.AchievementViewModel ClientAchievementsListViewModel =>
            new ObroRia.ViewModels.Client.Achievements.AchievementViewModel(
                ClientNavigationService, 
                Services.AchievementService);
        /// <summary>
        /// Gets null instead of a navigation service, and only the achievement service.
        /// </summary>
        public ObroRia.ViewModels.Client.Achievements.AchievementPlayerViewModel ClientAchievementPlayerViewModel =>
            new ObroRia.ViewModels.Client.Achievements.AchievementPlayerViewModel(
                null, 
                Services.AchievementService);
        public ObroRia.ViewModels.Client.HomePageViewModel ClientHomePageViewModel =>
            new ObroRia.ViewModels.Client.HomePageViewModel(
                ClientNavigationService,
                Services.VaultService, 
                Services.AccountInfoService);
        /// <summary>
        /// Soft login is routed in the client table, not the onboarding one, so it is wired to the
        /// client navigation service.
        /// </summary>
        public SoftLoginViewModel ClientSoftLoginViewModel =>
            new SoftLoginViewModel(
                ClientNavigationService,
                Services.AccountInfoService,
                Services.EncryptionService,
                Services.AuthenticationService,
                Services.VaultService,
                Services.DiagnosticService);
        public MenuViewModel ClientMenuViewModel =>
            new MenuViewModel(
                ClientNavigationService,
                Services.SettingsService,
                Services.AchievementService);
        /// <summary>
        /// Needs only the client navigation service.
        /// </summary>
        public SettingsMenuViewModel ClientSettingsMenuViewModel =>
            new SettingsMenuViewModel(
                ClientNavigationService);

        /// <summary>
        /// The client, extension, widget and popup unlock view models take the same five services
        /// in the same order. They differ only in the navigation service they receive: client,
        /// extension main, widget, or null for the popup.
        /// </summary>
        public ObroRia.ViewModels.Client.UnlockVaultViewModel ClientUnlockVaultViewModel =>
            new ObroRia.ViewModels.Client.UnlockVaultViewModel(
                ClientNavigationService,
                Services.VaultService,
                Services.AccountInfoService,
                Services.AuthenticationService,
                Services.ApiClientService,
                Services.DiagnosticService);
        /// <summary>
        /// List and main-page view models receive the VaultItemInteractor rather than the vault
        /// service directly. This holds here and for the extension list, main and search pages and
        /// the widget main page.
        /// </summary>
        public ObroRia.ViewModels.Client.VaultItemListViewModel ClientVaultItemListViewModel =>
            new ObroRia.ViewModels.Client.VaultItemListViewModel(
                ClientNavigationService,
                Services.VaultItemInteractor,
                Services.FaviconService);

        /// <summary>
        /// Confirming the old password and changing it are separate view models on the client
        /// service; only the change view model also gets password and achievement services.
        /// </summary>
        public ChangePasswordConfirmOldPasswordViewModel ClientConfirmOldPasswordViewModel =>
            new ChangePasswordConfirmOldPasswordViewModel(
                ClientNavigationService,
                Services.AuthenticationService);

        public ChangePasswordViewModel ClientChangePasswordViewModel =>
            new ChangePasswordViewModel(
                ClientNavigationService,
                Services.AuthenticationService,
                Services.PasswordService,
                Services.AchievementService);

        /// <summary>
        /// Update banners take only the auto-update service and no navigation service; the
        /// extension builds its own banner type further down.
        /// </summary>
        public ObroRia.ViewModels.Client.UpdateBannerViewModel ClientUpdateBannerViewModel =>
            new ObroRia.ViewModels.Client.UpdateBannerViewModel(
                Services.AutoUpdateService);
        
        /// <summary>
        /// Email change needs only the client navigation service and authentication.
        /// </summary>
        public ChangeEmailViewModel ClientChangeEmailViewModel =>
            new ChangeEmailViewModel(
                ClientNavigationService,
                Services.AuthenticationService);


        /// <summary>
        /// Returns the Lazy instance, the same object on every read. ClientNavigationService is
        /// read when the first read runs the factory.
        /// </summary>
        public PasswordGeneratorViewModel ClientPasswordGeneratorViewModel => lazyClientPasswordGeneratorViewModel.Value;

        /// <summary>
        /// The three add-device view models use the add-new-device window's service. Camera and
        /// manual entry also need account info.
        /// </summary>
        public AddNewDeviceLandingViewModel ClientAddNewDeviceLandingViewModel =>
            new AddNewDeviceLandingViewModel(
                AddNewDeviceNavigationService);

        public AddNewDeviceCameraViewModel ClientAddNewDeviceCameraViewModel =>
            new AddNewDeviceCameraViewModel(
                AddNewDeviceNavigationService,
                Services.AccountInfoService);

        public AddNewDeviceManualViewModel ClientAddNewDeviceManualViewModel =>
            new AddNewDeviceManualViewModel(
                AddNewDeviceNavigationService,
                Services.AccountInfoService);

        /// <summary>
        /// Unqualified detail view models resolve to ObroRia.ViewModels.Client.VaultItemDetail, the
        /// imported namespace; the extension counterparts below are spelled out in full. The client
        /// login detail takes vault, vault item, authentication, password and favicon services.
        /// </summary>
        public LoginItemDetailViewModel ClientLoginItemDetailViewModel =>
            new LoginItemDetailViewModel(
                ClientNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.AuthenticationService,
                Services.PasswordService,
                Services.FaviconService);
        public NoteItemDetailViewModel ClientNoteItemDetailViewModel =>
            new NoteItemDetailViewModel(
                ClientNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.AuthenticationService);
        /// <summary>
        /// Adds the credit card and achievement services to the vault, vault item and
        /// authentication services shared with the login and note details.
        /// </summary>
        public CreditCardItemDetailViewModel ClientCreditCardItemDetailViewModel =>
            new CreditCardItemDetailViewModel(
                ClientNavigationService,
                Services.VaultService,
                Services.VaultItemService,
                Services.AuthenticationService,
                Services.CreditCardService,
                Services.AchievementService);
        /// <summary>
        /// Takes favicon before vault, while the other client details pass vault first; each call
        /// must match its own constructor's parameter order.
        /// </summary>
        public PartialItemDetailViewModel ClientPartialItemDetailViewModel =>
            new PartialItemDetailViewModel(
                ClientNavigationService,
                Services.FaviconService,
                Services.VaultService);

        /// <summary>
        /// The general settings view model takes the import service alongside settings.
        /// </summary>
        public SettingsGeneralViewModel ClientSettingsGeneralViewModel =>
            new SettingsGeneralViewModel(
                ClientNavigationService,
                Services.ImportService,
                Services.SettingsService);

        /// <summary>
        /// The only settings view model given the app configuration.
        /// </summary>
        public SettingsAccountViewModel ClientSettingsAccountViewModel =>
            new SettingsAccountViewModel(
                ClientNavigationService,
                Services.AppConfiguration,
                Services.AccountInfoService,
                Services.AuthenticationService);

        public SettingsSecurityViewModel ClientSettingsSecurityViewModel =>
            new SettingsSecurityViewModel(
                ClientNavigationService,
                Services.SettingsService);

        /// <summary>
        /// Though named Client, the import view models are wired to ImportNavigationService, the
        /// import window's service, not the client one.
        /// </summary>
        public SettingsImportViewModel ClientSettingsImportViewModel =>
            new SettingsImportViewModel(
                ImportNavigationService,
                Services.ImportService,
                Services.VaultService,
                Services.VaultItemService,
                Services.AchievementService,
                Services.CreditCardService,
                Services.HivemindService);

        /// <summary>
        /// Argument order differs from SettingsImportViewModel: Hivemind comes before CreditCard
        /// here. Each constructor call has to match its own parameter list, not its neighbour's.
        /// </summary>
        public SettingsImportCSVViewModel ClientSettingsImportCSVViewModel =>
            new SettingsImportCSVViewModel(
                ImportNavigationService,
                Services.ImportService,
                Services.VaultService,
                Services.VaultItemService,
                Services.AchievementService,
                Services.HivemindService,
                Services.CreditCardService);

        /// <summary>
        /// The splash needs only import and Hivemind services besides navigation.
        /// </summary>
        public SettingsImportSplashViewModel ClientSettingsImportSplashViewModel =>
            new SettingsImportSplashViewModel(
                ImportNavigationService,
                Services.ImportService,
                Services.HivemindService);
        #endregion

        #region Extension
        /// <summary>
        /// Extension detail view models navigate within the extension HomeFrame. Unlike the client
        /// details, they take no vault or authentication service.
        /// </summary>
        public ObroRia.ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel ExtensionLoginItemDetailViewModel =>
            new ObroRia.ViewModels.Extension.VaultItemDetail.LoginItemDetailViewModel(
                ExtensionHomeNavigationService,
                Services.VaultItemService,
                Services.FaviconService,
                Services.PasswordService);
        public ObroRia.ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel ExtensionNoteItemDetailViewModel =>
            new ObroRia.ViewModels.Extension.VaultItemDetail.NoteItemDetailViewModel(
                ExtensionHomeNavigationService,
                Services.VaultItemService);
        /// <summary>
        /// Adds the credit card service to the vault item service the note detail uses.
        /// </summary>
        public ObroRia.ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel ExtensionCreditCardItemDetailViewModel =>
            new ObroRia.ViewModels.Extension.VaultItemDetail.CreditCardItemDetailViewModel(
                ExtensionHomeNavigationService,
                Services.VaultItemService,
                Services.CreditCardService);
        /// <summary>
        /// Partial detail needs only the favicon service besides navigation.
        /// </summary>
        public ObroRia.ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel ExtensionPartialItemDetailViewModel =>
            new ObroRia.ViewModels.Extension.VaultItemDetail.PartialItemDetailViewModel(
                ExtensionHomeNavigationService,
                Services.FaviconService);

        /// <summary>
        /// The only view model given three navigation services (main, home and search), one per
        /// frame of the extension window.
        /// </summary>
        public ObroRia.ViewModels.Extension.HomePageViewModel ExtensionHomePageViewModel =>
            new ObroRia.ViewModels.Extension.HomePageViewModel(
                ExtensionMainNavigationService,
                ExtensionHomeNavigationService,
                ExtensionSearchNavigationService,
                Services.SearchService);
        /// <summary>
        /// The extension main page is routed in the home table, so it gets the home service rather
        /// than the main one.
        /// </summary>
        public ObroRia.ViewModels.Extension.MainPageViewModel ExtensionMainPageViewModel =>
            new ObroRia.ViewModels.Extension.MainPageViewModel(
                ExtensionHomeNavigationService,
                Services.VaultItemInteractor,
                Services.FaviconService);

        /// <summary>
        /// Remember-login and update-login both get null for navigation, plus the same vault, vault
        /// item and favicon services.
        /// </summary>
        public ObroRia.ViewModels.Extension.RememberLoginViewModel ExtensionRememberLoginViewModel =>
            new ObroRia.ViewModels.Extension.RememberLoginViewModel(
                null,
                Services.VaultService,
                Services.VaultItemService,
                Services.FaviconService);
        /// <summary>
        /// Search results navigate in the SearchFrame. The list page below takes the same three
        /// catalogue services but uses the home service instead.
        /// </summary>
        public ObroRia.ViewModels.Extension.SearchResultsViewModel ExtensionSearchResultsViewModel =>
            new ObroRia.ViewModels.Extension.SearchResultsViewModel(
                ExtensionSearchNavigationService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService);
        public ObroRia.ViewModels.Extension.UpdateLoginViewModel ExtensionUpdateLoginViewModel =>
            new ObroRia.ViewModels.Extension.UpdateLoginViewModel(
                null,
                Services.VaultService,
                Services.VaultItemService,
                Services.FaviconService);
        public ObroRia.ViewModels.Extension.VaultItemListViewModel ExtensionVaultItemListViewModel =>
            new ObroRia.ViewModels.Extension.VaultItemListViewModel(
                ExtensionHomeNavigationService,
                Services.VaultItemInteractor,
                Services.FaviconService,
                Services.HostResolverService);

        /// <summary>
        /// Bound to the extension main frame, where its page is routed.
        /// </summary>
        public ObroRia.ViewModels.Extension.UnlockVaultViewModel ExtensionUnlockVaultViewModel =>
            new ObroRia.ViewModels.Extension.UnlockVaultViewModel(
                ExtensionMainNavigationService,
                Services.VaultService,
                Services.AccountInfoService,
                Services.AuthenticationService,
                Services.ApiClientService,
                Services.DiagnosticService);

        public ObroRia.ViewModels.Extension.UpdateBannerViewModel ExtensionUpdateBannerViewModel =>
            new ObroRia.ViewModels.Extension.UpdateBannerViewModel(
                Services.AutoUpdateService);

        /// <summary>
        /// Same Lazy pattern as the client generator, but a distinct instance bound to the
        /// extension's main navigation service.
        /// </summary>
        public PasswordGeneratorViewModel ExtensionPasswordGeneratorViewModel => lazyExtensionPasswordGeneratorViewModel.Value;
        #endregion

        #region Achievements
        /// <summary>
        /// Notification view models are created without arguments, a new one on every read.
        /// </summary>
        public AchievementNotificationViewModel AchievementNotificationViewModel =>
            new AchievementNotificationViewModel();
        public MultiAchievementNotificationViewModel MultiAchievementNotificationViewModel =>
            new MultiAchievementNotificationViewModel();
        #endregion

        #region Widget
        /// <summary>
        /// Widget pages navigate with the widget window's service, whose table routes both of them.
        /// </summary>
        public ObroRia.ViewModels.Widget.MainPageViewModel WidgetMainPageViewModel =>
            new ObroRia.ViewModels.Widget.MainPageViewModel(
                    WidgetNavigationService,
                    Services.VaultItemInteractor,
                    Services.FaviconService);

        public ObroRia.ViewModels.Widget.UnlockVaultViewModel WidgetUnlockVaultViewModel =>
            new ObroRia.ViewModels.Widget.UnlockVaultViewModel(
                WidgetNavigationService,
                Services.VaultService,
                Services.AccountInfoService,
                Services.AuthenticationService,
                Services.ApiClientService,
                Services.DiagnosticService);
        #endregion
        #region Popup
        /// <summary>
        /// Popup view models receive null instead of a navigation service.
        /// </summary>
        public ObroRia.ViewModels.Popup.UnlockVaultViewModel PopupUnlockVaultViewModel =>
            new ObroRia.ViewModels.Popup.UnlockVaultViewModel(
                null,
                Services.VaultService,
                Services.AccountInfoService,
                Services.AuthenticationService,
                Services.ApiClientService,
                Services.DiagnosticService);

        public ObroRia.ViewModels.Popup.ConfirmDeleteViewModel PopupConfirmDeleteViewModel =>
            new ObroRia.ViewModels.Popup.ConfirmDeleteViewModel(
                null,
                Services.FaviconService);
        #endregion

        /// <summary>
        /// The sync footer takes no navigation service, only the sync and vault services, and is
        /// built fresh on every read.
        /// </summary>
        public SyncFooterViewModel SyncFooterViewModel =>
            new SyncFooterViewModel(
                Services.SyncService,
                Services.VaultService);
    }
}
