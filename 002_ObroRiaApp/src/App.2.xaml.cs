/*
 * Boots the WPF app as one instance per user account, connects the shared service catalogue to
 * vault, authentication, power and session events, and runs an SSL websocket server that browser
 * extensions use to pair with the app and request fills. Messenger registrations send view-model
 * messages to the methods here that open, reuse or close the app's windows. Each tracked window is
 * held in a property that its show method sets and its Closed handler clears, so null means "not
 * open". A browser pairing request is shown at once when the vault is unlocked; otherwise it waits
 * for unlock and is denied if older than the timeout. A second launch signals the running instance
 * over a local websocket and then shuts itself down.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.HockeyApp;
using Microsoft.Win32;
using ObroRia.App.Events;
using ObroRia.App.Extensions;
using ObroRia.App.Pages.Client.Onboarding;
using ObroRia.App.Pages.Client.Settings.Extra;
using ObroRia.App.Util;
using ObroRia.App.ViewModel;
using ObroRia.App.WebExtension;
using ObroRia.App.Windows;
using ObroRia.Models;
using ObroRia.Models.Basics;
using ObroRia.Models.Network;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Services;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Messages.CreateVaultItem;
using ObroRia.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using WebSocketSharp;

namespace ObroRia.App
{
    public partial class App : Application
    {
        /// <summary>
        /// Named mutex created in CheckSingleInstance and released and disposed in
        /// CleanupResources.
        /// </summary>
        private Mutex _appMutex;
        /// <summary>
        /// True only when this process owns the mutex. CleanupResources checks it because
        /// ReleaseMutex throws on a mutex the caller does not own.
        /// </summary>
        private bool _hasAppMutexHandle;

        /// <summary>
        /// Typed shortcut. It is null when Application.Current is not an App.
        /// </summary>
        public static App Current => Application.Current as App;

        public IServiceCatalogue Services { get; private set; }

        // Hint: MainWindow will always be of type MainWindow, but as it is implemented by another
        // "lib", no explicit type usage was included.
        public MainWindow ExtensionWindow
        {
            get
            {
                // The as-cast returns null until Application_Startup assigns MainWindow.
                return MainWindow as MainWindow;
            }
        }

        /// <summary>
        /// Set by ShowThickClient and cleared by ClientWindow_Closed. Null means no client window
        /// is open, and the next ShowThickClient creates one.
        /// </summary>
        public ClientWindow ClientWindow { get; private set; }

        /// <summary>
        /// Set by ShowWidgetUI and cleared by WidgetWindow_Closed. While it is non-null,
        /// ShowWidgetUI reuses the open widget.
        /// </summary>
        public WidgetWindow WidgetWindow { get; private set; }

        /// <summary>
        /// Non-null while onboarding is open. Closing it runs FinishOnboarding, which either opens
        /// the client or shuts the app down.
        /// </summary>
        public OnboardingWindow OnboardingWindow { get; private set; }

        public ImportWindow ImportWindow { get; private set; }

        /// <summary>
        /// At most one verification window is kept. ShowVerificationWindow closes the previous one
        /// before creating a new one.
        /// </summary>
        public VerificationWindow VerificationWindow { get; private set; }

        private AddNewDeviceWindow AddNewDeviceWindow { get; set; }

        private PopupWindow ConfirmLogoutWindow { get; set; }

        private PopupWindow ConfirmDeleteWindow { get; set; }

        public EmptyWindow AddExtensionWindow { get; private set; }

        public EmptyWindow BackupKitWindow { get; private set; }

        private Util.ClipboardHelper ClipboardHelper { get; set; }

        /// <summary>
        /// Reads the server created in Application_Startup.
        /// </summary>
        public bool IsExtensionConnected => ExtensionServer.Connected;

        private WebExtension.ExtensionCommandBuilder CommandBuilder { get; set; }

        private WebExtension.SslServer ExtensionServer { get; set; }

        /// <summary>
        /// Action that will be located after browser extension will finish
        /// authorization
        /// </summary>
        public Action WidgetActionQueued { get; set; }

        /// <summary>
        /// Pairing request parked while the vault was not unlocked, or null when none is waiting.
        /// HandleUnregisteredWebsocketRequest sets it, VaultService_VaultUnlocked consumes it, and
        /// both logout handlers clear it. A newer request overwrites an older one.
        /// </summary>
        private UnregisteredWebsocketRequestEventArgs WebsocketVerificationArgs { get; set; }

        /// <summary>
        /// UTC time the pending request was parked. VaultService_VaultUnlocked compares it with the
        /// timeout.
        /// </summary>
        private DateTime WebsocketVerificationRequestTime { get; set; }

        /// <summary>
        /// A parked pairing request older than this when the vault unlocks is denied instead of
        /// shown.
        /// </summary>
        private static readonly TimeSpan WEBSOCKET_VERIFICATION_TIMEOUT = TimeSpan.FromSeconds(300);

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The mutex check comes first and picks the branch: the owner becomes the running app,
            // and any other process forwards a launch signal and exits.
            var checkSingle = CheckSingleInstance();
            // Flags are matched case-insensitively against whole arguments, so "--BACKGROUND"
            // counts but "--background=1" does not.
            var isBackground = e.Args.Any(s => s.Equals("--background", StringComparison.OrdinalIgnoreCase));
            var isLaunchedWithWindows = e.Args.Any(s => s.Equals("--autostart", StringComparison.OrdinalIgnoreCase));
            if (checkSingle)
            {
                // Relative file paths resolve against the current directory, so this pins them to
                // the install folder however the process was started.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID");
                // Crash upload runs on the thread pool and is not awaited, so startup does not
                // wait for the network.
                Task.Run(async () => await HockeyClient.Current.SendCrashesAsync(true));
                // On every OS version except 6.3, an implicit style keyed by the Image type gives
                // all Image elements high-quality bitmap scaling.
                if (Environment.OSVersion.Version.Major != 6 || Environment.OSVersion.Version.Minor != 3)
                {
                    var rbsm = new Style(typeof(Image));
                    rbsm.Setters.Add(new Setter(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality));
                    Resources.Add(typeof(Image), rbsm);
                }
                // Catches exceptions from any thread. LogUnhandledException uses null-conditionals
                // because this hook is attached before Services is assigned.
                AppDomain.CurrentDomain.UnhandledException += LogUnhandledException;

                // Services comes from the ViewModelLocator resource. It must be assigned before
                // the subscriptions below, which all dereference it.
                var locator = (ViewModelLocator)Resources["Locator"];
                Services = locator.Services;
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
                Services.AuthenticationService.LoggedOut += AuthenticationService_LoggedOut;
                Services.AuthenticationService.SoftLoggedOut += AuthenticationService_SoftLoggedOut;
                Services.VaultService.VaultUnlocked += VaultService_VaultUnlocked;
                Services.VaultService.VaultLocked += VaultService_VaultLocked;
                // One command builder is shared by the extension controller and the fill handlers
                // here, so both produce commands in the same format.
                CommandBuilder = new ExtensionCommandBuilder(Services.VaultItemService);
                var controller = new ExtensionController(this, CommandBuilder, Services.VaultItemService, Services.VaultService, Services.SearchService, Services.ApiClientService, Services.LoggerService);
                ExtensionServer = new SslServer(controller, Services.CertificateService, Services.ApiClientService, Services.DiagnosticService, Services.VaultService, Services.LoggerService);
                // Server events are subscribed before Start, so no early request arrives without a
                // handler.
                ExtensionServer.UnregisteredWebsocketRequest += HandleUnregisteredWebsocketRequest;
                ExtensionServer.WebsocketConnected += ExtensionServer_WebsocketConnected;
                // Without an account the server stays stopped. StartWebsocketServer starts it
                // later.
                if (Services.AccountInfoService.HasAccount())
                {
                    ExtensionServer.Start();
                }

                // Every registration uses this App as the recipient. The lambdas unpack message
                // fields into the parameters of the show methods.
                Messenger.Default.Register<FillPasswordMessage>(this, HandleFillPasswordMessage);
                Messenger.Default.Register<FillVaultItemMessage>(this, HandleFillVaultItemMessage);
                Messenger.Default.Register<EditVaultItemMessage>(this, HandleEditVaultItemMessage);
                Messenger.Default.Register<CreateVaultItemMessage>(this, HandleCreateVaultItemMessage);
                Messenger.Default.Register<ShowSettingsMessage>(this, HandleShowSettingsMessage);
                Messenger.Default.Register<ShowThickClientMessage>(this, m =>
                {
                    this.ShowThickClient();
                });
                Messenger.Default.Register<UpdateClientMessage>(this, HandleUpdateClientMessage);
                Messenger.Default.Register<ShowUpdateNotesMessage>(this, HandleShowUpdateNoteMessage);
                Messenger.Default.Register<ShowReportWindowMessage>(this, m =>
                {
                    ShowReportWindow(m.Details, m.Notes);
                });
                Messenger.Default.Register<ReportBrokenLinkMessage>(this, HandleReportBrokenLinkMessage);
                Messenger.Default.Register<ReportLogMessage>(this, HandleReportLogMessage);
                Messenger.Default.Register<AddNewDeviceMessage>(this, m =>
                {
                    ShowAddNewDeviceWindow();
                });
                Messenger.Default.Register<ShowImportWindowMessage>(this, m =>
                {
                    ShowImportWindow(m.ShowSkipMessage);
                });
                Messenger.Default.Register<ShowAddExtensionWindowMessage>(this, m =>
                {
                    ShowAddExtensionWindow();
                });
                Messenger.Default.Register<ShowBackupKitWindowMessage>(this, m =>
                {
                    ShowBackupKitWindow();
                });
                Messenger.Default.Register<LogoutMessage>(this, HandleLogoutMessage);
                Messenger.Default.Register<PermanentDeleteMessage>(this, HandlePermanentDeleteMessage);

                // The extension popup is created here but not shown. ExtensionWindow reads it back
                // through MainWindow.
                MainWindow = new MainWindow();
                ClipboardHelper = new Util.ClipboardHelper();

                // The client opens unless --background is given. With --autostart it opens only
                // when LaunchAtStartup is set. No flags: shown. --autostart with LaunchAtStartup
                // false: hidden. --background plus anything: hidden.
                if (!isBackground)
                {
                    if ((isLaunchedWithWindows && Services.SettingsService.LaunchAtStartup) || !isLaunchedWithWindows)
                    {
                        ShowThickClient();
                    }
                }

                // pre download favicons to spare current run
                Task.Run(async () => await Services.FaviconService.DownloadFaviconsAsync());
            }
            else
            {
                // Secondary instance: connects to the local websocket port on path /launch, sends
                // "launch" and disposes the socket. Shutdown follows, so this process never shows
                // a window.
                using (var ws = new WebSocket($"ws://localhost:{SslServer.WEBSOCKET_PORT}/launch"))
                {
                    ws.Connect();
                    ws.Send("launch");
                }

                Shutdown();
            }
        }

        private void ExtensionServer_WebsocketConnected(object sender, WebsocketConnectedEventArgs e)
        {
            // The server may raise this off the UI thread, so the work is queued on the
            // dispatcher. An open onboarding window is brought forward before
            // WebsocketConnectedMessage is broadcast with the connecting browser.
            Dispatcher.InvokeAsync(() =>
            {
                if (OnboardingWindow != null)
                {
                    ShowOnboardingWindow();
                }

                Messenger.Default.Send(new WebsocketConnectedMessage(e.Browser));
            });
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
            => Dispatcher.Invoke(CloseSensitiveWindows);

        private void VaultService_VaultUnlocked(object sender, EventArgs e)
        {
            // Pending pairing example: a request parked at time t and unlocked at t+299 s gives
            // diff < 300 s, so the verification window opens. Unlocking at t+300 s fails the
            // strict comparison, so the browser certificate is denied. Both paths clear the
            // pending request.
            if (WebsocketVerificationArgs != null)
            {
                var diff = DateTime.UtcNow.Subtract(WebsocketVerificationRequestTime);
                if (diff < WEBSOCKET_VERIFICATION_TIMEOUT)
                {
                    Dispatcher.Invoke(() =>
                    {
                        ShowVerificationWindow(WebsocketVerificationArgs);
                        // Cleared inside the dispatcher callback, after the window has been built
                        // from it.
                        WebsocketVerificationArgs = null;
                    });
                }
                else
                {
                    ExtensionServer.DenyBrowser(WebsocketVerificationArgs.BrowserCertificate);
                    WebsocketVerificationArgs = null;
                }
            }
            // A widget action queued while the vault was locked runs once the vault is unlocked,
            // then the extension popup closes.
            if (WidgetActionQueued != null)
            {
                WidgetActionQueued?.Invoke();
                ExtensionWindow.Close();
            }
        }

        // Delay start to check authorization with extension on other side first
        public void StartWebsocketServer() => ExtensionServer.Start();

        public void ShowAchievements()
        {
            // The achievements message goes out through afterAction, so it is sent only after the
            // client window's menu has loaded.
            this.ShowThickClient(() =>
            {
                Messenger.Default.Send(new ShowAchievementsMessage());
            });
        }

        private void LogUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // Only Exception objects are logged. Other thrown objects are ignored.
            if (args.ExceptionObject is Exception ex)
            {
                Services?.LoggerService?.Log(ex);
            }
        }

        private void AuthenticationService_LoggedOut(object sender, EventArgs e)
        {
            // Full logout: drop any pending pairing, clear the server certificate, stop the
            // server, close the sensitive windows and the client window, then show onboarding.
            WebsocketVerificationArgs = null;
            ExtensionServer.ClearServerCertificate();
            ExtensionServer.Stop();
            CloseSensitiveWindows();
            ClientWindow?.Close();
            this.ShowOnboardingWindow();
        }

        private void AuthenticationService_SoftLoggedOut(object sender, EventArgs e)
        {
            // Soft logout does the same server and window cleanup but keeps the client window open
            // and does not show onboarding.
            WebsocketVerificationArgs = null;
            ExtensionServer.ClearServerCertificate();
            ExtensionServer.Stop();
            CloseSensitiveWindows();
        }

        private void HandleUnregisteredWebsocketRequest(object sender, UnregisteredWebsocketRequestEventArgs e)
        {
            var args = e;
            // When unlocked, the verification window opens at once on the UI thread. Otherwise the
            // request is parked with a timestamp for VaultService_VaultUnlocked to handle.
            if (Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked)
            {
                Dispatcher.Invoke(() => ShowVerificationWindow(args));
            }
            else
            {
                WebsocketVerificationArgs = args;
                WebsocketVerificationRequestTime = DateTime.UtcNow;
            }
        }

        private void ShowVerificationWindow(UnregisteredWebsocketRequestEventArgs args)
        {
            // Closing the old window raises its Closed handler, which unsubscribes and clears the
            // property. Then a fresh window is built for the new token.
            if (VerificationWindow != null)
            {
                VerificationWindow.Close();
                VerificationWindow = null;
            }
            // The callback decides the pairing. Accepting registers the browser and server
            // certificates and unlocks an achievement without awaiting the returned task.
            // Rejecting denies the browser certificate.
            VerificationWindow = new VerificationWindow(args.VerificationToken, accepted =>
            {
                if (accepted)
                {
                    ExtensionServer.AcceptBrowser(args.BrowserCertificate, args.ServerCertificate);
                    Services.AchievementService.UnlockAchievementAsync(Models.Achievements.AchievementId.BrowserExtensionAddedWindows, null, false);
                }
                else
                {
                    ExtensionServer.DenyBrowser(args.BrowserCertificate);
                }
            });
            VerificationWindow.Closed += VerificationWindow_Closed;
            VerificationWindow.Show();
            VerificationWindow.Activate();
        }

        private void VerificationWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribing and clearing the reference lets the next request build a new window
            // instead of touching a closed one.
            VerificationWindow.Closed -= VerificationWindow_Closed;
            VerificationWindow = null;
        }

        private void CloseSensitiveWindows()
        {
            // Closed on vault lock, on logout, and on resume or session unlock while the vault is
            // not unlocked. The client, widget and extension popup windows are not in this set.
            VerificationWindow?.Close();
            AddNewDeviceWindow?.Close();
            ImportWindow?.Close();
            AddExtensionWindow?.Close();
            BackupKitWindow?.Close();
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    // On resume, sensitive windows close if the vault is not unlocked. The Invoke
                    // is needed because SystemEvents can raise this off the UI thread.
                    if (Services.VaultService.GetVaultStatus() != VaultStatus.Unlocked)
                    {
                        Dispatcher.Invoke(CloseSensitiveWindows);
                    }
                    // Background follow-up, not awaited: wait 1 s, sync, check for updates only if
                    // the last check is over 24 h old, then reset the inactivity timer. Last
                    // checked 30 h ago: check runs. Last checked 2 h ago: skipped.
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        await Services.SyncService.SyncWithServerAsync();
                        if (Services.AutoUpdateService.LastChecked < DateTime.UtcNow.Subtract(TimeSpan.FromHours(24)))
                        {
                            await Services.AutoUpdateService.CheckForUpdateAsync();
                        }
                        Services.VaultService.ResetInactivityTimer();
                    });
                    break;
                case PowerModes.Suspend:
                    // The vault is locked on suspend only when LockOnSleep is enabled and the
                    // vault is currently unlocked.
                    if (Services.SettingsService.LockOnSleep)
                    {
                        if (Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked)
                        {
                            Services.VaultService.LockVault();
                        }
                    }
                    break;
            }
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    // On screen lock, the vault is locked only when LockOnScreenLocked is set and
                    // the vault is unlocked.
                    if (Services.SettingsService.LockOnScreenLocked && Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked)
                    {
                        Services.VaultService.LockVault();
                    }
                    break;
                case SessionSwitchReason.SessionUnlock:
                    // Session unlock repeats the resume handling exactly: close sensitive windows
                    // if locked, then the same delayed sync, update check and inactivity reset.
                    if (Services.VaultService.GetVaultStatus() != VaultStatus.Unlocked)
                    {
                        Dispatcher.Invoke(CloseSensitiveWindows);
                    }
                    Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        await Services.SyncService.SyncWithServerAsync();
                        if (Services.AutoUpdateService.LastChecked < DateTime.UtcNow.Subtract(TimeSpan.FromHours(24)))
                        {
                            await Services.AutoUpdateService.CheckForUpdateAsync();
                        }
                        Services.VaultService.ResetInactivityTimer();
                    });
                    break;
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e) => CleanupResources();

        /// <summary>
        /// Cleanup runs on an unhandled UI exception too. e.Handled is left unset.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) => CleanupResources();

        private bool CheckSingleInstance()
        {
            // The mutex name joins the assembly GUID, the user domain and the user name, so each
            // user account gets its own single instance. With no GuidAttribute the GUID part is
            // empty and the name is still per user.
            var assemblyGuid = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), true).FirstOrDefault() as GuidAttribute;
            var mutexId = $"{assemblyGuid?.Value}-{Environment.UserDomainName}-{Environment.UserName}";

            // createdNew is not used. Ownership is decided only by WaitOne below.
            _appMutex = new Mutex(false, mutexId, out bool createdNew);

            _hasAppMutexHandle = false;

            try
            {
                // Waits up to 500 ms, so a running instance that is shutting down has a moment to
                // release the mutex.
                _hasAppMutexHandle = _appMutex.WaitOne(500, false);
            }
            catch (AbandonedMutexException)
            {
                // AbandonedMutexException means a previous holder died without releasing. The wait
                // still grants ownership, so it counts as a success.
                _hasAppMutexHandle = true;
            }

            return _hasAppMutexHandle;
        }

        private void CleanupResources()
        {
            // SystemEvents are static events that would keep this App referenced, so the handlers
            // are removed first.
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;

            Services?.LoggerService.Log("Stopping websocket server...");
            ExtensionServer?.Stop();
            ExtensionServer?.Dispose();
            Services?.LoggerService.Log("Stopped websocket server");
            try
            {
                // A second cleanup call, such as exit after a dispatcher exception, reaches
                // ReleaseMutex on a disposed mutex. That throws ObjectDisposedException, which is
                // caught and logged below.
                if (_hasAppMutexHandle)
                {
                    _appMutex.ReleaseMutex();
                }

                _appMutex.Dispose();
            }
            catch (ObjectDisposedException oe)
            {
                Services?.LoggerService.Log(oe);
            }
            catch (AbandonedMutexException ae)
            {
                Services?.LoggerService.Log(ae);
            }
            ClipboardHelper?.Dispose();
        }

        private void HandleLogoutMessage(LogoutMessage m)
        {
            // Any open logout confirmation is closed and replaced. The Closed lambda clears the
            // property so a closed popup is never reused.
            ConfirmLogoutWindow?.Close();
            ConfirmLogoutWindow = new PopupWindow
            {
                Title = Strings.LogoutTitle
            };
            ConfirmLogoutWindow.Closed += (s, e) =>
            {
                ConfirmLogoutWindow = null;
            };
            // With a client window open, the dialog is owned by it and centred over it. Otherwise
            // it is centred on the screen.
            if (ClientWindow != null)
            {
                ConfirmLogoutWindow.Owner = ClientWindow;
                ConfirmLogoutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                ConfirmLogoutWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // On confirmation, the message's OnAccept runs first, then LogoutAsync is awaited,
            // which leads to AuthenticationService_LoggedOut.
            ConfirmLogoutWindow.PopupCallbackEvent += async (s, e) =>
            {
                m.OnAccept?.Invoke();
                await Services.AuthenticationService.LogoutAsync();
            };
            ConfirmLogoutWindow.ConfirmLogout();
            // ShowDialog blocks this handler until the popup closes.
            ConfirmLogoutWindow.ShowDialog();
        }

        private void HandlePermanentDeleteMessage(PermanentDeleteMessage m)
        {
            // Same replace, owner and modal pattern as the logout popup. Confirmation only invokes
            // OnAccept; the delete itself is left to the sender.
            ConfirmDeleteWindow?.Close();
            ConfirmDeleteWindow = new PopupWindow
            {
                Title = Strings.DeleteItem
            };
            ConfirmDeleteWindow.Closed += (s, e) =>
            {
                ConfirmDeleteWindow = null;
            };
            if (ClientWindow != null)
            {
                ConfirmDeleteWindow.Owner = ClientWindow;
                ConfirmDeleteWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                ConfirmDeleteWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            ConfirmDeleteWindow.PopupCallbackEvent += (s, e) =>
            {
                m.OnAccept?.Invoke();
            };
            ConfirmDeleteWindow.ConfirmDelete(m.Item);
            ConfirmDeleteWindow.ShowDialog();
        }

        private void HandleFillPasswordMessage(FillPasswordMessage m)
        {
            // The fill command is sent to the connected extension, then the extension popup and
            // any widget close.
            var command = CommandBuilder.CreateFillPasswordCommand(m.Password);
            ExtensionServer.Send(command);
            Services.LoggerService.Log("Sent fillPassword websocket command");
            this.ExtensionWindow.Close();
            this.WidgetWindow?.Close();
        }

        private void HandleFillVaultItemMessage(FillVaultItemMessage m)
        {
            // Here the windows close before the command is built and sent. That is the reverse of
            // the password fill order.
            this.ExtensionWindow.Close();
            this.WidgetWindow?.Close();
            string command = CommandBuilder.CreateFillVaultItemCommand(m.Item, m.OpenAndFill);
            ExtensionServer.Send(command);
            Services.LoggerService.Log("Sent fillVaultItem websocket command");
        }

        private void HandleEditVaultItemMessage(EditVaultItemMessage m)
            => this.ShowThickClient(() => ClientWindow.EditVaultItem(m.Item));

        private void HandleCreateVaultItemMessage(CreateVaultItemMessage m)
            => this.ShowThickClient(() => ClientWindow.CreateVaultItem(m.Type));

        private void HandleShowSettingsMessage(ShowSettingsMessage m) => this.ShowThickClient(null);

        private void HandleShowUpdateNoteMessage(ShowUpdateNotesMessage m)
        {
            ExtensionWindow?.Close();
            this.ShowThickClient(() => ClientWindow.OpenUpdateNotes());
        }

        private void HandleUpdateClientMessage(UpdateClientMessage m)
        {
            // Nothing happens unless the update status is Ready. Then the client window closes and
            // the installer file is started as a separate process.
            if (Services.AutoUpdateService.Status.Equals(UpdateStatus.Ready))
            {
                ClientWindow?.Close();
                System.Diagnostics.Process.Start(Services.AutoUpdateService.InstallerFilePath);
            }
        }

        private void HandleReportBrokenLinkMessage(ReportBrokenLinkMessage obj)
        {
            // The report includes the query currently set in the extension popup.
            string vaultItemQuery = ExtensionWindow.GetVaultItemQuery();
            ShowReportWindow($"Broken URL Report: {vaultItemQuery}", "");
        }

        private void HandleReportLogMessage(ReportLogMessage obj)
        {
            // Null-conditionals pass a null log to the report window if the logger is missing.
            string log = Services?.LoggerService?.GetLog();
            ShowReportWindow(log, "");
        }

        internal void ActivateThickClientWindow()
            => this.ShowThickClient();

        internal void ShowThickClient(Action afterAction = null)
        {
            // With no account, onboarding is shown instead of the client.
            if (!Services.AccountInfoService.HasAccount())
            {
                Dispatcher.InvokeAsync(this.ShowOnboardingWindow);
            }
            else
            {
                // Both paths are queued on the dispatcher, so afterAction runs after this method
                // returns and callers on any thread are supported.
                Dispatcher.InvokeAsync(() =>
                {
                    if (ClientWindow == null)
                    {
                        ClientWindow = new ClientWindow();
                        ClientWindow.Closed += ClientWindow_Closed;
                        ClientWindow.Show();
                    }

                    ClientWindow.Activate();

                    // If Activate did not make the window active, it is minimized and restored to
                    // its earlier state as a second attempt to bring it forward. A minimized
                    // window comes back as Normal.
                    if (!ClientWindow.IsActive)
                    {
                        var windowState = ClientWindow.WindowState;
                        ClientWindow.WindowState = WindowState.Minimized;
                        ClientWindow.WindowState = windowState != WindowState.Minimized ? windowState : WindowState.Normal;
                    }

                    Messenger.Default.Send(new FocusPrimaryElementMessage());

                    // afterAction runs at once if the menu is loaded, otherwise exactly once on
                    // MenuLoaded.
                    if (ClientWindow.IsMenuLoaded)
                    {
                        afterAction?.Invoke();
                    }
                    else if (afterAction != null)
                    {
                        // The handler is declared before it is assigned so the lambda can
                        // unsubscribe itself.
                        EventHandler handler = null;
                        handler = (s, e) =>
                        {
                            afterAction?.Invoke();
                            ClientWindow.MenuLoaded -= handler;
                        };
                        ClientWindow.MenuLoaded += handler;
                    }
                });
            }
        }

        private void ClientWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the reference makes the next ShowThickClient create a fresh client window.
            ClientWindow.Closed -= ClientWindow_Closed;
            ClientWindow = null;
        }

        internal void ShowOnboardingWindow()
        {
            // Same create-or-reuse and minimize-restore pattern as the client window. This one
            // runs synchronously, so callers off the UI thread go through the dispatcher, as
            // ShowThickClient does.
            if (OnboardingWindow == null)
            {
                OnboardingWindow = new OnboardingWindow();
                OnboardingWindow.Closed += OnboardingWindow_Closed;
                OnboardingWindow.Show();
            }

            OnboardingWindow.Activate();

            if (!OnboardingWindow.IsActive)
            {
                var windowState = OnboardingWindow.WindowState;
                OnboardingWindow.WindowState = WindowState.Minimized;
                OnboardingWindow.WindowState = windowState != WindowState.Minimized ? windowState : WindowState.Normal;
            }
        }

        private async void OnboardingWindow_Closed(object sender, EventArgs e)
        {
            // The reference is cleared before FinishOnboarding, so ShowThickClient inside it never
            // sees the closed window.
            OnboardingWindow.Closed -= OnboardingWindow_Closed;
            OnboardingWindow = null;
            await FinishOnboarding();
        }

        private async Task FinishOnboarding()
        {
            // Closing onboarding with an account opens the client and ends the onboarding
            // analytics with the current stage marked Failure. Without an account, the device-key
            // stage is marked Failure, finished, and the app shuts down.
            if (Services.AccountInfoService.HasAccount())
            {
                ShowThickClient();
                Services.HivemindService.FinishCurrentOnboardingStage(Models.Hivemind.Status.Failure);
                await Services.HivemindService.FinishOnboardingAsync();
            }
            else
            {
                Services.HivemindService.FinishCurrentReceiveDeviceKeyStage(Models.Hivemind.Status.Failure);
                await Services.HivemindService.FinishReceiveDeviceKeyAsync();
                Shutdown();
            }
        }

        internal void ShowExtensionUI(Point mouse, string query)
        {
            // Queued on the UI thread. PositionWindow places the popup so its right edge is 25
            // units right of the pointer and its top 10 units below it.
            Dispatcher.InvokeAsync(() =>
            {
                ExtensionWindow.SetVaultItemQuery(query);
                ExtensionWindow.Show();
                PositionWindow(ExtensionWindow, mouse, 25, 10);
            });
        }

        internal void ShowExtensionUI(Rect windowDimensions, double topBar, Point mouse, string query)
        {
            // Places the popup against a browser window rectangle: its right edge and top edge,
            // plus the height of the browser's top bar.
            Dispatcher.InvokeAsync(() =>
            {
                ExtensionWindow.SetVaultItemQuery(query);
                ExtensionWindow.Show();
                ExtensionWindow.Left = 0;
                ExtensionWindow.Top = 0;

                // The right edge of the browser window is X + Width. For example, X=100 and
                // Width=1200 give 1300.
                var right = windowDimensions.Width + windowDimensions.X;
                var top = windowDimensions.Y;

                var screen = WpfScreen.GetLegacyScreenFrom(mouse);
                if (!screen.IsPrimary)
                {
                    var primaryScreen = new WpfScreen(System.Windows.Forms.Screen.PrimaryScreen);
                    // Ratio between the primary and target screen scaling. Primary 1.0 with
                    // secondary 1.5 gives 1.0*1.5 = 1.5. Primary 1.5 with secondary 1.0 gives
                    // 1.5/1.0 = 1.5.
                    var pixelDif = primaryScreen.PixelFactor < screen.PixelFactor ? (primaryScreen.PixelFactor * screen.PixelFactor) : (primaryScreen.PixelFactor / screen.PixelFactor);

                    // TransformFromDevice converts device pixels into device-independent units
                    // using the popup's current composition target. The screen origin and the
                    // popup width and top bar are both converted.
                    var o = PresentationSource.FromVisual(ExtensionWindow).CompositionTarget.TransformFromDevice.Transform(new Point(screen.Bounds.Left, screen.Bounds.Top));
                    var currentWindowSize = PresentationSource.FromVisual(ExtensionWindow).CompositionTarget.TransformFromDevice.Transform(new Point(ExtensionWindow.Width, topBar));

                    var oy = screen.Bounds.Top > 0 ? o.Y : screen.Bounds.Top;
                    var ox = screen.Bounds.Left > 0 ? o.X : screen.Bounds.Left;
                    var height = screen.Bounds.Height * screen.PixelFactor;
                    var maxHeight = oy + height;
                    // The top is rescaled only when it lies strictly inside the target screen's
                    // vertical span, from oy to oy plus the scaled screen height.
                    if (top > oy && top < maxHeight)
                    {
                        if (oy > 0)
                        {
                            top = ((top - oy) * pixelDif) + oy;
                        }
                        else if (top < 0)
                        {
                            top = ((oy - top) * pixelDif);
                        }
                        else
                        {
                            top -= oy * pixelDif + oy;
                        }
                    }

                    // A negative screen origin scales the right edge as a whole. Otherwise only
                    // the offset from the screen's left origin is scaled.
                    if (ox < 0)
                    {
                        right *= pixelDif;
                    }
                    else
                    {
                        right = ((right - ox) * pixelDif) + ox;
                    }

                    ExtensionWindow.Top = top + (currentWindowSize.Y * pixelDif);
                    ExtensionWindow.Left = right - ((20 + currentWindowSize.X) * (screen.Bounds.Left > 0 ? pixelDif : 1));
                }
                else
                {
                    // Primary screen example: right 1300, popup width 350, Y 50 and topBar 80 give
                    // Left = 1300-350-20 = 930 and Top = 50+80-10 = 120.
                    ExtensionWindow.Left = right - ExtensionWindow.Width - 20;
                    ExtensionWindow.Top = top + topBar - 10;
                }
                // When the popup loses focus, any queued widget action is dropped, so it runs on
                // unlock only while the popup is still active.
                ExtensionWindow.Deactivated += ClearWidgetAction;
                ExtensionWindow.Show();
                ExtensionWindow.Activate();
            });
        }

        private void ClearWidgetAction(object sender = null, EventArgs e = null)
        {
            // Drops the action that VaultService_VaultUnlocked would otherwise run.
            WidgetActionQueued = null;
            ExtensionWindow.Closing -= ClearWidgetAction;
        }

        private void PositionWindow(Window window, Point mouse, int horizontalOffset, int verticalOffset, bool showAgain = true)
        {
            // The raw device-pixel point is kept because mouse is overwritten with its converted
            // value.
            var startPoint = new Point(mouse.X, mouse.Y);
            mouse = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice.Transform(mouse);

            // The right edge lands horizontalOffset units right of the pointer. Left is that point
            // minus the window width.
            window.Left = mouse.X + horizontalOffset - window.Width;

            window.Top = mouse.Y + verticalOffset;

            // On the first pass the window is shown and closed, then positioned once more from the
            // original device point with showAgain false. That limits the recursion to one level.
            // Both passes then show, activate, click at (5,5) and focus.
            if (showAgain)
            {
                window.Show();
                window.Close();
                PositionWindow(window, startPoint, horizontalOffset, verticalOffset, false);
            }

            window.Show();
            window.Activate();
            window.ClickInWindow(5, 5);
            window.Focus();
        }

        internal void ShowWidgetUI(Point mouse, string query)
            => this.ShowWidgetUI(mouse, query, VaultItemType.LoginItem);

        internal void ShowWidgetUI(Point mouse, string query, VaultItemType type)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // A widget is created only when none is open. An open widget keeps its original
                // query and type.
                if (WidgetWindow == null)
                {
                    WidgetWindow = new WidgetWindow((query, type));
                    WidgetWindow.Loaded += (s, e) =>
                    {
                        // if window will be called just after monitor scaling to other then default,
                        // scaling parameters will be wrong so we need to renew starting window position
                        // and try to set new window parameters few times
                        var startPoint = new Point(mouse.X, mouse.Y);
                        for (int i = 0; i < 3; i++)
                        {
                            mouse = PresentationSource.FromVisual(WidgetWindow).CompositionTarget.TransformFromDevice.Transform(startPoint);
                            WidgetWindow.Left = mouse.X - WidgetWindow.Width;
                            WidgetWindow.Top = mouse.Y + 5;
                        }

                        // widget is always set below target window field
                        var maxHeight = MonitorInfoHelper.GetHeight(WidgetWindow) - (WidgetWindow.Top + 5) + MonitorInfoHelper.RefTop(WidgetWindow);
                        // maxHeight is the space below the widget and maxWindowHeight the space
                        // above it, less 15. Monitor height 1080, RefTop 0, Top 600: 1080-605 =
                        // 475 below and 1080-475-15 = 590 above, so it goes above with MaxHeight
                        // 590. Top 300 gives 775 below and 290 above, so it stays below.
                        var maxWindowHeight = MonitorInfoHelper.GetHeight(WidgetWindow) - maxHeight - 15;

                        // if widget is too small, it will be set above of target window
                        if (maxHeight >= maxWindowHeight)
                        {
                            WidgetWindow.MaxHeight = maxHeight;
                            WidgetWindow.Top = WidgetWindow.Top + 5;
                            WidgetWindow.IsAboveField = false;
                        }
                        else
                        {
                            WidgetWindow.MaxHeight = maxWindowHeight;
                            WidgetWindow.Top = WidgetWindow.Top - 10;
                            // IsAboveField decides the click position in the queued callback
                            // below: the bottom row when above, the top row when below.
                            WidgetWindow.IsAboveField = true;
                        }
                    };
                    if (WidgetWindow != null)
                    {
                        WidgetWindow.Closed += WidgetWindow_Closed;
                    }

                    WidgetWindow?.Show();
                }

                // The nested InvokeAsync queues the click and focus behind the current dispatcher
                // work. The click hits a point 26 units left of the widget's right edge.
                Dispatcher.InvokeAsync(() =>
                {
                    WidgetWindow?.ClickInWindow((int)WidgetWindow.Width - 26, WidgetWindow.IsAboveField ? (int)WidgetWindow.Height - 1 : 0);
                    WidgetWindow?.Activate();
                    WidgetWindow?.Focus();
                });
            });
        }

        private void WidgetWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the reference lets the next ShowWidgetUI build a new widget with the new
            // query.
            WidgetWindow.Closed -= WidgetWindow_Closed;
            WidgetWindow = null;
        }

        internal void ShowNewLoginItemPopup(LoginItem newItem)
        {
            // Save and update popups are not tracked, so each call opens its own window. Invoke
            // waits until the popup is shown.
            Dispatcher.Invoke(() =>
            {
                PopupWindow popupWindow = new PopupWindow();
                popupWindow.AddNewLogin(newItem);
                popupWindow.Show();
                popupWindow.Activate();
            });
        }

        internal void ShowUpdateLoginItemPopup(List<LoginItem> oldItems, LoginItem newItem)
        {
            Dispatcher.Invoke(() =>
            {
                PopupWindow popupWindow = new PopupWindow();
                popupWindow.UpdateLogin(oldItems, newItem);
                popupWindow.Show();
                popupWindow.Activate();
            });
        }

        internal void ShowReportWindow(string details, string notes)
        {
            // Report windows are not tracked, so each call opens a separate window on the calling
            // thread.
            var window = new ReportWindow(details, notes);
            window.Show();
            window.Activate();
        }

        internal void ShowAddNewDeviceWindow()
        {
            // An open add-device window is closed and replaced rather than reused, unlike the
            // import window.
            AddNewDeviceWindow?.Close();
            AddNewDeviceWindow = new AddNewDeviceWindow();
            AddNewDeviceWindow.Closed += AddNewDeviceWindow_Closed;
            AddNewDeviceWindow.Show();
            AddNewDeviceWindow.Activate();
        }

        private void AddNewDeviceWindow_Closed(object sender, EventArgs e)
        {
            AddNewDeviceWindow.Closed -= AddNewDeviceWindow_Closed;
            AddNewDeviceWindow = null;
        }

        internal void ShowImportWindow(bool showSkipMessage)
        {
            // An open import window is reused. showSkipMessage is applied only when the window is
            // created.
            if (ImportWindow == null)
            {
                ImportWindow = new ImportWindow(showSkipMessage)
                {
                    Title = Strings.ImportWindowTitle
                };
                ImportWindow.Closed += (sender, args) =>
                {
                    this.ImportWindow = null;
                };
            }
            ImportWindow.Show();
            ImportWindow.Activate();
        }

        internal void ShowAddExtensionWindow()
        {
            // Hosts the settings add-extension page in a generic window. It is reused while open
            // and cleared on close.
            if (this.AddExtensionWindow == null)
            {
                this.AddExtensionWindow = new EmptyWindow
                {
                    Title = Strings.AddBrowserExtensions
                };
                var page = new SettingsAddExtensionPage();
                this.AddExtensionWindow.SetContent(page);
                this.AddExtensionWindow.Closed += (s, e) =>
                {
                    this.AddExtensionWindow = null;
                };
            }
            this.AddExtensionWindow.Show();
            this.AddExtensionWindow.Activate();
        }

        internal void ShowBackupKitWindow()
        {
            // Hosts the backup kit page in a generic window, with the same reuse-while-open
            // pattern as the add-extension window.
            if (this.BackupKitWindow == null)
            {
                this.BackupKitWindow = new EmptyWindow
                {
                    Title = Strings.BackupKit
                };
                var page = new OnboardingBackupKit(true);
                this.BackupKitWindow.SetContent(page);
                this.BackupKitWindow.Closed += (s, e) =>
                {
                    this.BackupKitWindow = null;
                };
            }
            this.BackupKitWindow.Show();
            this.BackupKitWindow.Activate();
        }
    }
}
