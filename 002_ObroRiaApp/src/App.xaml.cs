/*
 * Acts as the WPF application object: it keeps one running instance per Windows user, wires
 * services, system events and messenger handlers at startup, runs the local SSL websocket server
 * that browser extensions talk to, and owns every secondary window. A second instance only
 * forwards its command-line arguments to the first over a websocket and shuts down. Each window
 * property holds at most one window and is reset to null by that window's Closed handler, so the
 * next request builds a fresh one. Vault lock, logout, resume and session unlock close the
 * sensitive windows. CleanupResources runs on exit and on unhandled dispatcher exceptions to
 * detach static events, stop the server and release the instance mutex.
 */
using GalaSoft.MvvmLight.Messaging;
using Microsoft.HockeyApp;
using Microsoft.Win32;
using Newtonsoft.Json;
using ObroRia.App.Pages.Client.Settings.Extra;
using ObroRia.App.Pages.Client.Onboarding;
using ObroRia.App.ViewModel;
using ObroRia.App.Windows;
using ObroRia.Models;
using ObroRia.Models.Hivemind;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.LoginItem;
using ObroRia.Models.WebExtension;
using ObroRia.Services;
using ObroRia.Models.Network;
using ObroRia.Models.Achievements;
using ObroRia.Services.Events;
using ObroRia.Services.Interfaces;
using ObroRia.App.WebExtension;
using ObroRia.App.Util;
using ObroRia.App.Extensions;
using ObroRia.ViewModels.Messages;
using ObroRia.ViewModels.Messages.CreateVaultItem;
using ObroRia.App.Events;
using ObroRia.App.Win32Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using Forms = System.Windows.Forms;
using WebSocketSharp;
using LogLevel = ObroRia.Services.Interfaces.LogLevel;
using DrawingPoint = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using ExtensionWindow = ObroRia.App.Windows.MainWindow;
using ObroRia.App.Pages.Client;
using ObroRia.ViewModels.Resources;
using ObroRia.Common;
using ObroRia.ViewModels;
using System.Runtime.InteropServices;

namespace ObroRia.App
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Named mutex created by CheckSingleInstance and kept for the whole process lifetime, so
        /// other instances of the same user see it as taken.
        /// </summary>
        private Mutex _appMutex;
        /// <summary>
        /// True only when this process owns the mutex, either because WaitOne succeeded or because
        /// the mutex was abandoned; CleanupResources checks it because releasing a mutex the thread
        /// does not own throws.
        /// </summary>
        private bool _hasAppMutexHandle;
        private static readonly TimeSpan WEBSOCKET_VERIFICATION_TIMEOUT = TimeSpan.FromSeconds(300);

        /// <summary>
        /// Hides the base Current with a typed cast; it is null if the running application object
        /// is not an App.
        /// </summary>
        public new static App Current => System.Windows.Application.Current as App;
        public IServiceCatalogue Services { get; private set; }
        /// <summary>
        /// MainWindow is assigned an ExtensionWindow during first-instance startup, so this cast
        /// yields null before that point.
        /// </summary>
        public ExtensionWindow ExtensionWindow => MainWindow as ExtensionWindow;
        public ClientWindow ClientWindow { get; private set; }
        public WidgetWindow WidgetWindow { get; private set; }
        public OnboardingWindow OnboardingWindow { get; private set; }
        public ImportWindow ImportWindow { get; private set; }
        public ExportWindow ExportWindow { get; private set; }
        /// <summary>
        /// Created in startup and holds one window per pending pairing request; entries leave the
        /// list through VerificationWindow_Closed.
        /// </summary>
        public List<VerificationWindow> VerificationWindows { get; private set; }
        private AddNewDeviceWindow AddNewDeviceWindow { get; set; }
        private PopupWindow ConfirmLogoutWindow { get; set; }
        private PopupWindow ConfirmDeleteWindow { get; set; }
        public EmptyWindow AddExtensionWindow { get; private set; }
        public EmptyWindow BackupKitWindow { get; private set; }
        public EmptyWindow SocialShareWindow { get; private set; }
        private ClipboardHelper ClipboardHelper { get; set; }
        /// <summary>
        /// Reads the server's state; ExtensionServer is only built on the first-instance startup
        /// path.
        /// </summary>
        public bool IsExtensionConnected => ExtensionServer.Connected;
        private ExtensionCommandBuilder CommandBuilder { get; set; }
        private SslServer ExtensionServer { get; set; }
        /// <summary>
        /// Action requested while the vault was locked; VaultService_VaultUnlocked runs and clears
        /// it, and ClearWidgetAction drops it without running it.
        /// </summary>
        public Action UnlockActionQueued { get; set; }
        /// <summary>
        /// Run by ClearWidgetAction when the extension window loses focus without an unlock; the
        /// unlock handler clears it first so it does not fire after a successful unlock.
        /// </summary>
        public Action DismissActionQueued { get; set; }

        //-------------------------------------------------------------------------
        #region Startup
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Must run first: it creates and tries to own the per-user mutex, and false means
            // another instance of the same user already holds it.
            var isFirstInstance = CheckSingleInstance();
            // Both flags are matched case-insensitively anywhere in the argument list, so
            // "--Background" also counts.
            var background = e.Args.Any(s => string.Equals("--background", s, StringComparison.OrdinalIgnoreCase));
            var autostart = e.Args.Any(s => string.Equals("--autostart", s, StringComparison.OrdinalIgnoreCase));

            if (isFirstInstance)
            {
                // Makes relative paths resolve against the executable's folder instead of whatever
                // folder the process was launched from.
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
                HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID");
                // Sending is fire-and-forget; startup does not wait for it.
                Task.Run(async () => await HockeyClient.Current.SendCrashesAsync(true));

                // The implicit image style is added on every OS version except NT 6.3.
                if (Environment.OSVersion.Version.Major != 6 || Environment.OSVersion.Version.Minor != 3)
                {
                    // Fix high res images on higher dpi
                    var imageStyle = new Style(typeof(Image));
                    // An implicit style keyed by the Image type applies high-quality bitmap
                    // scaling to every Image in the app that has no explicit style.
                    imageStyle.Setters.Add(new Setter(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.HighQuality));
                    Resources.Add(typeof(Image), imageStyle);
                }

                // Only logs; it does not keep the process alive after a non-UI-thread exception.
                AppDomain.CurrentDomain.UnhandledException += LogUnhandledException;

                // The locator is declared in the application resources; everything below depends
                // on Services being set here.
                var locator = (ViewModelLocator)Resources["Locator"];
                Services = locator.Services;

                // SystemEvents events are static, which is why CleanupResources detaches these
                // handlers again.
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                // Both logout kinds stop the extension server and close sensitive windows; only a
                // full logout also closes the client and shows onboarding.
                Services.AuthenticationService.LoggedOut += AuthenticationService_LoggedOut;
                Services.AuthenticationService.SoftLoggedOut += AuthenticationService_SoftLoggedOut;
                Services.VaultService.VaultUnlocked += VaultService_VaultUnlocked;
                Services.VaultService.VaultLocked += VaultService_VaultLocked;
                // Premium and trial changes share one handler, which checks both flags together.
                Services.AccountInfoService.IsPremiumChanged += AccountInfoService_PaymentInfoChanged;
                Services.AccountInfoService.IsTrialChanged += AccountInfoService_PaymentInfoChanged;
                // Every handled user input resets the vault auto-lock timer, see
                // InputManager_PostNotifyInput.
                InputManager.Current.PostNotifyInput += InputManager_PostNotifyInput;

                VerificationWindows = new List<VerificationWindow>();
                // The same builder instance is shared by the controller and by the fill handlers
                // in this class, so all extension commands are built the same way.
                CommandBuilder = new ExtensionCommandBuilder(Services.VaultItemService);
                var controller = new ExtensionController(this, CommandBuilder, Services.VaultItemService, Services.VaultService, Services.SearchService, Services.ApiClientService, Services.LoggerService);
                ExtensionServer = new SslServer(controller, Services.CertificateService, Services.EncryptionService, Services.ApiClientService, Services.DiagnosticService, Services.VaultService, Services.LoggerService);
                // Unknown browsers trigger a pairing window; a completed connection refreshes
                // onboarding and notifies view models.
                ExtensionServer.UnregisteredWebsocketRequest += HandleUnregisteredWebsocketRequest;
                ExtensionServer.WebsocketConnected += ExtensionServer_WebsocketConnected;

                // Without an account the server stays stopped until StartWebsocketServer is
                // called.
                if (Services.AccountInfoService.HasAccount())
                {
                    ExtensionServer.Start();
                }

                // All handlers are registered with this App as recipient and stay registered for
                // the process lifetime.
                Messenger.Default.Register<FillPasswordMessage>(this, HandleFillPasswordMessage);
                // The true flag also delivers subclasses of FillVaultItemMessage, which
                // HandleFillVaultItemMessage relies on to receive FillLoginItemMessage.
                Messenger.Default.Register<FillVaultItemMessage>(this, true, HandleFillVaultItemMessage);
                Messenger.Default.Register<EditVaultItemMessage>(this, HandleEditVaultItemMessage);
                Messenger.Default.Register<CreateVaultItemMessage>(this, HandleCreateVaultItemMessage);
                Messenger.Default.Register<ShowSettingsMessage>(this, HandleShowSettingsMessage);
                Messenger.Default.Register<ShowThickClientMessage>(this, HandleShowThickClientMessage);
                Messenger.Default.Register<UpdateClientMessage>(this, HandleUpdateClientMessage);
                Messenger.Default.Register<ShowUpdateNotesMessage>(this, HandleShowUpdateNoteMessage);
                Messenger.Default.Register<ShowReportWindowMessage>(this, (m) => ShowReportWindow(m.Details, m.Notes));
                Messenger.Default.Register<ReportBrokenLinkMessage>(this, HandleReportBrokenLinkMessage);
                Messenger.Default.Register<ReportLogMessage>(this, HandleReportLogMessage);
                Messenger.Default.Register<AddNewDeviceMessage>(this, (m) => ShowAddNewDeviceWindow());
                Messenger.Default.Register<ShowImportWindowMessage>(this, (m) => ShowImportWindow(m.ShowSkipMessage));
                Messenger.Default.Register<ShowAddExtensionWindowMessage>(this, (m) => ShowAddExtensionWindow());
                Messenger.Default.Register<ShowBackupKitWindowMessage>(this, (m) => ShowBackupKitWindow());
                Messenger.Default.Register<ShowExportWindowMessage>(this, (m) => ShowExportWindow());
                Messenger.Default.Register<LogoutMessage>(this, HandleLogoutMessage);
                Messenger.Default.Register<PermanentDeleteMessage>(this, HandlePermanentDeleteMessage);
                Messenger.Default.Register<ShowSocialShareWindowMessage>(this, (m) => ShowSocialShareWindow());

                // The extension window becomes the application's MainWindow but is not shown here;
                // the extension UI methods show it on demand.
                MainWindow = new ExtensionWindow();
                ClipboardHelper = new ClipboardHelper();

                // "--background" never shows the client; a normal launch always does;
                // "--autostart" shows it only when LaunchAtStartup is on, so "--autostart" with
                // that setting off stays hidden.
                if (!background && ((autostart && Services.SettingsService.LaunchAtStartup) || !autostart))
                {
                    ShowThickClient();
                }
            }
            else
            {
                // use websocket to tell first instance that user clicked a link
                using (var webSocket = new WebSocket(String.Format("ws://localhost:{0}/launch", SslServer.WEBSOCKET_PORT)))
                {
                    // Second-instance path: connects to the first instance's server on its
                    // websocket port at the /launch path and sends the arguments as a JSON array,
                    // e.g. ["--background"].
                    webSocket.Connect();
                    webSocket.Send(JsonConvert.SerializeObject(e.Args));
                }

                // The second instance exits right after forwarding, without showing any window.
                Shutdown();
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Null-conditional access because this event can fire before Services is assigned or
            // after it is disposed.
            Services?.LoggerService?.Log(e.Exception);

            // Authenticated tracking is used only while the vault is unlocked; any other status
            // falls back to unauthenticated tracking.
            if (Services?.VaultService?.GetVaultStatus() == VaultStatus.Unlocked)
            {
                Services?.DiagnosticService?.TrackEvent(ClientEvent.UnobservedTaskException, e.Exception.ToString());
            }
            else
            {
                Services?.DiagnosticService?.TrackEventUnauthenticated(ClientEvent.UnobservedTaskException, e.Exception.ToString());
            }
        }

        private async void AccountInfoService_PaymentInfoChanged(object sender, PaymentInfoChangedEventArgs e)
        {
            // Only a paid premium account unlocks the achievement; premium trial accounts do not.
            if (e.IsPremium && !e.IsTrial)
            {
                // Async void event handler, so an exception here is not observed by the caller.
                await Services.AchievementService.UnlockAchievementAsync(AchievementId.AccountUpgrade);
            }
        }

        private void InputManager_PostNotifyInput(object sender, NotifyInputEventArgs e)
        {
            // Only input that some element marked handled counts as user activity.
            if (!e.StagingItem.Input.Handled)
            {
                return;
            }

            // Type patterns cover text, mouse button, wheel, keyboard, stylus and touch input; any
            // other input kind leaves the timer alone.
            switch (e.StagingItem.Input)
            {
                case TextCompositionEventArgs _:
                case MouseButtonEventArgs _:
                case MouseWheelEventArgs _:
                case KeyboardEventArgs _:
                case StylusEventArgs _:
                case TouchEventArgs _:
                    // Each matching input resets the timeout, so the vault locks only after a
                    // stretch with none of these.
                    Services.VaultService.ResetVaultTimeout();
                    break;
            }
        }

        private void ExtensionServer_WebsocketConnected(object sender, WebsocketConnectedEventArgs e)
        {
            // The event is raised by the server, so the UI work is queued onto the dispatcher
            // thread.
            Dispatcher.InvokeAsync(() =>
            {
                // When onboarding is open, ShowOnboardingWindow only reactivates it and brings it
                // to the front, since the window already exists.
                if (OnboardingWindow != null)
                {
                    ShowOnboardingWindow();
                }

                Messenger.Default.Send(new WebsocketConnectedMessage(e.Browser));
            });
        }

        private void VaultService_VaultLocked(object sender, EventArgs e)
        {
            // Invoke marshals to the UI thread and blocks the raising thread until the windows are
            // closed.
            Dispatcher.Invoke(new Action(CloseSensitiveWindows));
        }

        /// <summary>
        /// UnlockActionQueued holds an action requested from the extension while the vault was
        /// locked; it runs on the next unlock only. DismissActionQueued is cleared before the
        /// action runs and the window closes, so ClearWidgetAction does not fire it.
        /// </summary>
        private void VaultService_VaultUnlocked(object sender, EventArgs e)
        {
            if (UnlockActionQueued != null)
            {
                var unlockAction = UnlockActionQueued;
                DismissActionQueued = null;
                UnlockActionQueued = null;
                unlockAction.Invoke();
                // The extension window is closed after the queued action has run, not before.
                ExtensionWindow.Close();
            }
        }

        public void StartWebsocketServer()
        {
            // Used to start the server later, when it was not started at startup because no
            // account existed yet.
            ExtensionServer.Start();
        }

        public void ShowAchievements()
        {
            // The navigation runs only once the client menu is loaded, per ShowThickClient.
            ShowThickClient(() =>
            {
                Messenger.Default.Send(new ShowMenuItemMessage(MenuItemType.Achievements));
            });
        }
        #endregion

        private void LogUnhandledException(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject may be any object, so non-Exception values are ignored.
            if (args.ExceptionObject is Exception exception)
            {
                Services?.LoggerService?.Log(exception);
            }
        }
        #region WebSocket

        private void AuthenticationService_LoggedOut(object sender, EventArgs e)
        {
            // Close all existing connections
            ExtensionServer.ClearServerCertificate();
            // The certificate is cleared before stopping, then sensitive windows and the client
            // close and onboarding is shown.
            ExtensionServer.Stop();
            CloseSensitiveWindows();
            ClientWindow?.Close();
            ShowOnboardingWindow();
        }

        private void AuthenticationService_SoftLoggedOut(object sender, EventArgs e)
        {
            // close all existing connections
            ExtensionServer.ClearServerCertificate();
            // A soft logout keeps the client window open and does not open onboarding.
            ExtensionServer.Stop();
            CloseSensitiveWindows();
        }

        private void HandleUnregisteredWebsocketRequest(object sender, UnregisteredWebsocketRequestEventArgs e)
        {
            // Invoke creates the window on the UI thread and blocks the raising thread until
            // ShowVerificationWindow returns.
            var args = e;
            Dispatcher.Invoke(new Action(() => ShowVerificationWindow(args)));
        }

        private void ShowVerificationWindow(UnregisteredWebsocketRequestEventArgs args)
        {
            // A token gets at most one window: an older window matching the same token is closed,
            // and its Closed handler removes it from the list.
            var existingWindow = VerificationWindows.Where(w => w.TokenMatches(args.VerificationToken)).FirstOrDefault();
            existingWindow?.Close();

            // A null browser name becomes empty; otherwise ".exe" is removed and the result
            // title-cased, e.g. "chrome.exe" becomes "Chrome".
            string browser = args.BrowserCertificate.BrowserName != null ? args.BrowserCertificate.BrowserName : "";
            browser = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(browser.Replace(".exe", ""));

            // The callback either accepts the browser with both certificates and unlocks the
            // achievement without awaiting it, or denies the browser certificate.
            var window = new VerificationWindow(new ExtensionPairRequest(args.VerificationToken, browser,
                accepted =>
                {
                    if (accepted)
                    {
                        ExtensionServer.AcceptBrowser(args.BrowserCertificate, args.ServerCertificate);
                        Services.AchievementService.UnlockAchievementAsync(AchievementId.BrowserExtensionAddedWindows);
                    }
                    else
                    {
                        ExtensionServer.DenyBrowser(args.BrowserCertificate);
                    }
                }));

            // Places the window near the top-right of the primary working area; with factor 1, a
            // working area at x 0 and width 1920 and a 400 wide window give Left 1500 and Top 20.
            double scaleFactor = new WpfScreen(Screen.PrimaryScreen).PixelFactor;
            double windowWidth = window.Width / scaleFactor;
            double htmlElementWidth = Screen.PrimaryScreen.WorkingArea.Width - windowWidth - 20;

            // 20 is the arbitrary margin (in pixels, not scaled) we want to reserve between elements
            window.Left = Screen.PrimaryScreen.WorkingArea.Left * scaleFactor + htmlElementWidth * scaleFactor;
            window.Top = Screen.PrimaryScreen.WorkingArea.Top * scaleFactor + 20 * scaleFactor;

            // Subscribed before Show so that any close, including one from CloseSensitiveWindows,
            // removes the window from the list.
            window.Closed += VerificationWindow_Closed;
            VerificationWindows.Add(window);
            window.Show();
        }

        private void VerificationWindow_Closed(object sender, EventArgs e)
        {
            // The handler unsubscribes itself so the closed window keeps no reference back to App.
            if (sender is VerificationWindow window)
            {
                window.Closed -= VerificationWindow_Closed;
                VerificationWindows.Remove(window);
            }
        }
        #endregion

        private void CloseSensitiveWindows()
        {
            // ToList copies the list first because each Close runs VerificationWindow_Closed,
            // which removes from VerificationWindows during the loop.
            VerificationWindows.ToList().ForEach(w => w.Close());
            // Null-conditional because these windows exist only while open; their Closed handlers
            // reset the properties. The client, widget and onboarding windows are not closed here.
            AddNewDeviceWindow?.Close();
            ImportWindow?.Close();
            AddExtensionWindow?.Close();
            BackupKitWindow?.Close();
            ExportWindow?.Close();
            SocialShareWindow?.Close();
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only resume and suspend are handled; other power modes are ignored.
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    {
                        // After resume, sensitive windows close unless the vault is still
                        // unlocked, marshalled to the UI thread.
                        if (Services.VaultService.GetVaultStatus() != VaultStatus.Unlocked)
                        {
                            Dispatcher.Invoke(new Action(CloseSensitiveWindows));
                        }

                        // Wait arbitrary amount so network is up
                        Task.Run(async () =>
                        {
                            // The sync runs on the thread pool after the delay; the handler does
                            // not wait for it.
                            await Task.Delay(1000);
                            await Services.SyncService.SyncWithServerAsync();
                        });
                        break;
                    }
                case PowerModes.Suspend:
                    {
                        // Locks only when the lock-on-sleep setting is on and the vault is
                        // currently unlocked.
                        if (Services.SettingsService.LockOnSleep && Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked)
                        {
                            Services.VaultService.LockVault();
                        }
                        break;
                    }
            }
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Mirrors the power handler: lock on screen lock, and close windows plus sync on
            // unlock.
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    {
                        // Uses the separate lock-on-screen-locked setting, and only acts on an
                        // unlocked vault.
                        if (Services.SettingsService.LockOnScreenLocked && Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked)
                        {
                            Services.VaultService.LockVault();
                        }
                        break;
                    }
                case SessionSwitchReason.SessionUnlock:
                    {
                        // Same as resume: sensitive windows close if the vault is no longer
                        // unlocked.
                        if (Services.VaultService.GetVaultStatus() != VaultStatus.Unlocked)
                        {
                            Dispatcher.Invoke(new Action(CloseSensitiveWindows));
                        }

                        // Wait arbitrary amount so network is up
                        Task.Run(async () =>
                        {
                            // Sync after a delay, not awaited, as on resume.
                            await Task.Delay(1000);
                            await Services.SyncService.SyncWithServerAsync();
                        });
                        break;
                    }
            }
        }

        //-------------------------------------------------------------------------
        #region Exit
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Normal shutdown path; the dispatcher exception handler runs the same cleanup.
            CleanupResources();
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Handled is left false, so WPF still treats the exception as unhandled after logging
            // and cleanup.
            Services?.LoggerService?.Log(e.Exception);
            CleanupResources();
        }

        private bool CheckSingleInstance()
        {
            // The mutex name joins the assembly GUID, user domain and user name, so separate users
            // can each run one instance; without a GuidAttribute the GUID part is empty.
            var guidAttribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false).FirstOrDefault() as GuidAttribute;
            string appGuid = guidAttribute?.Value;
            string mutexId = $"{appGuid}-{Environment.UserDomainName}-{Environment.UserName}";
            // The mutex is created unowned; ownership is taken by WaitOne below.
            _appMutex = new Mutex(false, mutexId, out bool createNew);
            _hasAppMutexHandle = false;
            try
            {
                // Waits up to 500 ms, which gives an exiting instance time to release the mutex.
                _hasAppMutexHandle = _appMutex.WaitOne(500, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means its previous owner ended without releasing it; WaitOne
                // throws but this thread still gains ownership.
                _hasAppMutexHandle = true;
            }

            return _hasAppMutexHandle;
        }

        private void CleanupResources()
        {
            // Static event handlers are detached so they stop firing into a shutting-down App.
            SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
            SystemEvents.SessionSwitch -= SystemEvents_SessionSwitch;
            TaskScheduler.UnobservedTaskException -= TaskScheduler_UnobservedTaskException;

            Services?.LoggerService.Log("Stopping websocket server...");

            // Null-conditional because a second instance never builds the server.
            ExtensionServer?.Stop();
            ExtensionServer?.Dispose();

            Services?.LoggerService.Log("Stopped websocket server");

            try
            {
                // Cleanup can run twice, from the dispatcher exception and from exit; the catches
                // below log the errors from a second release or disposal.
                if (_hasAppMutexHandle)
                {
                    _appMutex.ReleaseMutex();
                }

                // Disposal happens even when the mutex was not owned.
                _appMutex.Dispose();
            }
            catch (ObjectDisposedException e)
            {
                Services?.LoggerService.Log(e);
            }
            catch (AbandonedMutexException e)
            {
                Services?.LoggerService.Log(e);
            }

            ((IDisposable)Services)?.Dispose();

            // Disposed last, after the services.
            ClipboardHelper?.Dispose();
        }
        #endregion

        //-------------------------------------------------------------------------
        #region Messages
        private void HandleLogoutMessage(LogoutMessage m)
        {
            // At most one logout confirmation exists; a previous one is closed and its Closed
            // handler clears the property.
            ConfirmLogoutWindow?.Close();
            ConfirmLogoutWindow = new PopupWindow {Title = Strings.LogoutTitle};
            ConfirmLogoutWindow.Closed += (s, e) =>
            {
                ConfirmLogoutWindow = null;
            };

            if (ClientWindow != null)
            {
                // Centred on the client window and owned by it when the client is open, otherwise
                // centred on the screen.
                ConfirmLogoutWindow.Owner = ClientWindow;
                ConfirmLogoutWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                ConfirmLogoutWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // On accept, the message's callback runs first and then logout is awaited inside an
            // async lambda.
            ConfirmLogoutWindow.PopupCallbackEvent += async (s, e) =>
            {
                m.OnAccept?.Invoke();
                await Services.AuthenticationService.LogoutAsync();
            };

            // Configures the popup as a logout confirmation; ShowDialog blocks until it closes.
            ConfirmLogoutWindow.ConfirmLogout();
            ConfirmLogoutWindow.ShowDialog();
        }

        private void HandlePermanentDeleteMessage(PermanentDeleteMessage m)
        {
            // Same single-window pattern as the logout confirmation.
            ConfirmDeleteWindow?.Close();
            ConfirmDeleteWindow = new PopupWindow();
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

            // Count above 1 uses the multi-item text with the count; otherwise, for 1 or fewer,
            // the single item in m.Item is shown.
            if (m.Count > 1)
            {
                ConfirmDeleteWindow.Title = Strings.DeleteItems;
                ConfirmDeleteWindow.ConfirmMultiDelete(m.Count);
            }
            else
            {
                ConfirmDeleteWindow.Title = Strings.DeleteItem;
                ConfirmDeleteWindow.ConfirmDelete(m.Item);
            }

            // Modal, so the handler returns only after the popup closes.
            ConfirmDeleteWindow.ShowDialog();
        }

        private void HandleFillPasswordMessage(FillPasswordMessage m)
        {
            // Builds the command with the shared builder and sends it through the extension
            // server.
            var command = CommandBuilder.CreateFillPasswordCommand(m.Password);
            ExtensionServer.Send(command);

            Services.LoggerService.Log("Sent fillPassword websocket command");

            // The extension window closes but keeps its state; the widget closes as well.
            ExtensionWindow.CloseAndKeepState();
            WidgetWindow?.Close();
        }

        private void HandleFillVaultItemMessage(FillVaultItemMessage m)
        {
            // Both windows close even when the fill is rejected below.
            ExtensionWindow.CloseAndKeepState();
            WidgetWindow?.Close();

            // A login item needs a valid Website or a valid LoginUrl; when both fail the check,
            // e.g. both empty, nothing is sent.
            if (m.Item is LoginItem item && !(Services.HostResolverService.IsValidUrl(item.LoginMetadata.Website)
                                              || Services.HostResolverService.IsValidUrl(item.LoginMetadata.LoginUrl)))
            {
                Services.LoggerService.Log("Can't fill LoginItem if website and loginUrl are invalid");
                return;
            }

            string command;

            if (m.Item is LoginItem loginItem)
            {
                // The login is decrypted and an OTP is generated from its secret; a non-empty code
                // is copied through the clipboard message and announced by a notification.
                var itemContent = Services.VaultItemService.DecryptLoginItem(loginItem);
                var otp = Services.OTPService.GenerateOTP(itemContent.OTP);

                if (!string.IsNullOrEmpty(otp))
                {
                    Messenger.Default.Send(new UpdateClipboardMessage(otp, false));
                    Services.NotificationService.ShowOTPCopiedNotification(loginItem.LoginMetadata.Name);
                }

                // The metadata and decrypted content are combined into one object for the command
                // builder.
                DecryptedLoginItem decryptedItem = new DecryptedLoginItem(loginItem, itemContent);

                // The FillLoginItemMessage subclass carries query and whitelist match data; the
                // base message uses OpenAndFill instead.
                if (m is FillLoginItemMessage lm)
                {
                    command = CommandBuilder.CreateFillLoginItemCommand(decryptedItem, lm.QueryMatch, lm.WhitelistMatch);
                }
                else
                {
                    command = CommandBuilder.CreateFillVaultItemCommand(decryptedItem, m.OpenAndFill);
                }
            }
            else
            {
                // Non-login items go to the builder without decryption.
                command = CommandBuilder.CreateFillVaultItemCommand(m.Item, m.OpenAndFill);
            }

            ExtensionServer.Send(command);

            Services.LoggerService.Log("Sent fillVaultItem websocket command");
        }

        private void HandleEditVaultItemMessage(EditVaultItemMessage m)
        {
            // When the client reports unsaved changes, the edit request is dropped.
            if (ClientWindow != null && ClientWindow.CheckForUnsavedChanges())
            {
                return;
            }

            ShowThickClient(async () =>
            {
                // The async lambda runs as an async void Action; it waits 250 ms after the client
                // is shown before starting the edit.
                await Task.Delay(250);
                ClientWindow.EditVaultItem(m.Item);
            });
        }

        private void HandleCreateVaultItemMessage(CreateVaultItemMessage m)
        {
            ShowThickClient(async () =>
            {
                // Same 250 ms wait as for edits, then creation of the requested item type.
                await Task.Delay(250);
                ClientWindow.CreateVaultItem(m.Type);
            });
        }

        private void HandleShowSettingsMessage(ShowSettingsMessage m)
        {
            ShowThickClient();
        }

        private void HandleShowThickClientMessage(ShowThickClientMessage m)
        {
            Action afterAction = null;
            if (m.SyncOnShow)
            {
                // A sync is attached only when requested; otherwise the client is just shown.
                afterAction = async () => await Services.SyncService.SyncWithServerAsync();
            }
            ShowThickClient(afterAction);
        }

        private void HandleShowUpdateNoteMessage(ShowUpdateNotesMessage m)
        {
            // The extension window closes with its state kept, then the client opens the update
            // notes once its menu is loaded.
            ExtensionWindow?.CloseAndKeepState();
            ShowThickClient(() => ClientWindow.OpenUpdateNotes());
        }

        private void HandleUpdateClientMessage(UpdateClientMessage m)
        {
            // Acts only when an update is ready: the client closes first, then the installer
            // starts.
            if (Services.AutoUpdateService.Status.Equals(UpdateStatus.UpdateReady))
            {
                ClientWindow?.Close();

                try
                {
                    Process.Start(Services.AutoUpdateService.InstallerFilePath);
                }
                catch (Win32Exception e)
                {
                    // A start failure, e.g. a missing installer file, is logged as an error.
                    Services?.LoggerService?.Log("Autoupdate couldn't be launched.\n\n" + e.ToString(), LogLevel.Error);
                }
            }
        }

        private void HandleReportBrokenLinkMessage(ReportBrokenLinkMessage obj)
        {
            // The report text is built from the extension window's current query.
            string url = ExtensionWindow.GetVaultItemQuery();
            ShowReportWindow("Broken URL Report: " + url, "");
        }

        private void HandleReportLogMessage(ReportLogMessage obj)
        {
            if (Services == null)
            {
                return;
            }

            // The larger limit needs both an account and an unlocked vault; the log is then
            // requested at 200 below the chosen limit, e.g. 10000 gives 9800.
            bool hasAccount = Services.AccountInfoService.HasAccount() && Services.VaultService.GetVaultStatus() == VaultStatus.Unlocked;
            var limit = hasAccount ? Services.ApiClientService.FeedbackMaxLength : Services.ApiClientService.FeedbackLimitedMaxLength;
            var log = Services.LoggerService.GetLog(limit - 200);
            ShowReportWindow(log, "");
        }
        #endregion

        //-------------------------------------------------------------------------
        #region Window Helpers
        internal void ActivateThickClientWindow()
        {
            // Same as ShowThickClient with no follow-up action.
            ShowThickClient();
        }

        internal void ShowThickClient(Action afterAction = null)
        {
            // Without an account, onboarding is shown instead and afterAction is discarded.
            if (!Services.AccountInfoService.HasAccount())
            {
                Dispatcher.InvokeAsync(ShowOnboardingWindow);
                return;
            }

            Dispatcher.InvokeAsync(() =>
            {
                // Created once and reused until its Closed handler clears the property.
                if (ClientWindow == null)
                {
                    ClientWindow = new ClientWindow();
                    ClientWindow.Closed += ClientWindow_Closed;
                    ClientWindow.Show();
                }

                ClientWindow.Activate();
                // If Activate did not bring the window forward, it is minimized and restored; a
                // minimized window returns as Normal, a maximized one stays maximized.
                if (!ClientWindow.IsActive)
                {
                    WindowState previousWindowState = ClientWindow.WindowState;
                    ClientWindow.WindowState = System.Windows.WindowState.Minimized;
                    ClientWindow.WindowState = previousWindowState == System.Windows.WindowState.Minimized ? System.Windows.WindowState.Normal : previousWindowState;
                }

                // Asks the view models to focus their main element.
                Messenger.Default.Send(new FocusPrimaryElementMessage());

                // The action runs now if the menu is loaded, otherwise it is handed to the window
                // to run after the menu loads.
                if (ClientWindow.IsMenuLoaded)
                {
                    afterAction?.Invoke();
                }
                else
                {
                    if (afterAction != null)
                    {
                        ClientWindow.QueuedUnlockAction = afterAction;
                    }
                }
            });
        }

        private void ClientWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the property makes the next ShowThickClient create a new window.
            ClientWindow.Closed -= ClientWindow_Closed;
            ClientWindow = null;
        }

        internal void ShowOnboardingWindow()
        {
            // Same create-once and force-to-front pattern as the client window.
            if (OnboardingWindow == null)
            {
                OnboardingWindow = new OnboardingWindow();
                OnboardingWindow.Closed += OnboardingWindow_Closed;
                OnboardingWindow.Show();
            }

            OnboardingWindow.Activate();
            if (!OnboardingWindow.IsActive)
            {
                WindowState previousWindowState = OnboardingWindow.WindowState;
                OnboardingWindow.WindowState = System.Windows.WindowState.Minimized;
                OnboardingWindow.WindowState = previousWindowState == System.Windows.WindowState.Minimized ? System.Windows.WindowState.Normal : previousWindowState;
            }
        }

        /// <summary>
        /// Closing onboarding ends the flow, whether it succeeded or not.
        /// </summary>
        private async void OnboardingWindow_Closed(object sender, EventArgs e)
        {
            OnboardingWindow.Closed -= OnboardingWindow_Closed;
            OnboardingWindow = null;

            await FinishOnboarding();
        }

        private async Task FinishOnboarding()
        {
            // The new-account flag is captured before FinishOnboarding is called.
            var newAccount = Services.HivemindService.IsNewAccount == true;
            Services.HivemindService.FinishOnboarding();

            // With an account, the client opens, and new accounts land on Achievements; without
            // one, any started device-key receive is marked failed and finished, then the app
            // shuts down.
            if (Services.AccountInfoService.HasAccount())
            {
                Action goToMenu = null;
                if (newAccount)
                {
                    goToMenu = () => Messenger.Default.Send(new ShowMenuItemMessage(MenuItemType.Achievements));
                }

                ShowThickClient(goToMenu);
            }
            else
            {
                if (Services.HivemindService.IsReceiveDeviceKeyStarted())
                {
                    Services.HivemindService.FinishCurrentReceiveDeviceKeyStage(Status.Failure);
                    await Services.HivemindService.FinishReceiveDeviceKeyAsync();
                }
                Shutdown();
            }
        }

        internal void ShowExtensionUI(System.Windows.Point mouse, string query)
        {
            // Simple variant: the window is placed with its right edge 25 past the mouse x and its
            // top 10 below the mouse y.
            Dispatcher.InvokeAsync(() =>
            {
                ExtensionWindow.SetVaultItemQuery(query);
                ExtensionWindow.Show();
                PositionWindowAtPoint(ExtensionWindow, mouse, 25, 10);

                ShowAndFocusExtension(ExtensionWindow);
            });
        }

        internal void ShowExtensionUI(System.Windows.Rect windowDimensions, double topBar, System.Windows.Point mouse, string query, string browser)
        {
            System.Windows.Point positionPoint;
            int horizontalOffset;
            int verticalOffset;

            // Exact case-insensitive match with "chrome"; a null browser counts as not Chrome.
            bool isChrome = "Chrome".ToLowerInvariant().Equals(browser?.ToLowerInvariant());

            // All DPIs start at 96, which stays in use when the DPI APIs below are not called.
            uint dpiForSystem = 96;
            uint dpiX = 96;
            uint dpiY = 96;

            var osVersion = Environment.OSVersion.Version;

            // Windows Version >= 10
            if (osVersion.Major >= 10)
            {
                // The system DPI is read only on major version 10 and above.
                dpiForSystem = User32.GetDpiForSystem();
            }

            User32.RECT elementPositionPx;

            if (isChrome)
            {
                // Point (0,0) with default-to-primary returns the primary monitor, used for
                // Chrome's coordinate correction.
                IntPtr topLeftMonitor = User32.MonitorFromPoint(new User32.POINT { X = 0, Y = 0 }, User32.MONITOR_DEFAULTTOPRIMARY);
                User32.MONITORINFO monitorInfoTopLeft = new User32.MONITORINFO { cbSize = (uint)Marshal.SizeOf(typeof(User32.MONITORINFO)) };
                User32.GetMonitorInfoW(topLeftMonitor, ref monitorInfoTopLeft);

                // For example 144 DPI gives a ratio of 1.5.
                double dpiRatioTopLeft = (dpiForSystem / 96.0);

                // Chrome's coordinates get a 10 unit inset on each axis before correction.
                int chromeWebElementPositionX = (int)windowDimensions.Left + 10;
                int chromeWebElementPositionY = (int)windowDimensions.Top + 10;

                // This is needed to handle negative coordinate systems
                if (chromeWebElementPositionX > (monitorInfoTopLeft.rcMonitor.Right / dpiRatioTopLeft))
                {
                    // Coordinates past the primary monitor's edge in scaled units are shifted to
                    // physical pixels: Right 3840 at ratio 1.5 gives 2560, so x 3000 becomes 3000
                    // - 2560 + 3840 = 4280.
                    chromeWebElementPositionX = (chromeWebElementPositionX - (int)(monitorInfoTopLeft.rcMonitor.Right / dpiRatioTopLeft)) + monitorInfoTopLeft.rcMonitor.Right;
                }

                if (chromeWebElementPositionY > (monitorInfoTopLeft.rcMonitor.Bottom / dpiRatioTopLeft))
                {
                    chromeWebElementPositionY = (chromeWebElementPositionY - (int)(monitorInfoTopLeft.rcMonitor.Bottom / dpiRatioTopLeft)) + monitorInfoTopLeft.rcMonitor.Bottom;
                }

                // Width and height are kept; only the origin was corrected.
                elementPositionPx = new User32.RECT
                {
                    Left = chromeWebElementPositionX,
                    Top = chromeWebElementPositionY,
                    Right = chromeWebElementPositionX + (int)windowDimensions.Width,
                    Bottom = chromeWebElementPositionY + (int)windowDimensions.Height
                };
            }
            else
            {
                // Other browsers' dimensions are used as given, truncated to integers.
                elementPositionPx = new User32.RECT
                {
                    Left = (int)windowDimensions.Left,
                    Top = (int)windowDimensions.Top,
                    Right = (int)windowDimensions.Right,
                    Bottom = (int)windowDimensions.Bottom
                };
            }

            // The monitor that contains the element, or the nearest one.
            IntPtr elementMonitor = User32.MonitorFromRect(ref elementPositionPx, User32.MONITOR_DEFAULTTONEAREST);

            if (isChrome)
            {
                // Negative Coordinate System Monitor Special Handling
                if (elementPositionPx.Left < 0 || elementPositionPx.Top < 0)
                {
                    // The monitor's effective DPI is read only on 6.3 and newer; otherwise dpiX
                    // stays 96.
                    if (osVersion.Major >= 10 || (osVersion.Major == 6 && osVersion.Minor == 3))
                    {
                        User32.GetDpiForMonitor(elementMonitor, User32.MONITOR_DPI_TYPE.MDT_EFFECTIVE_DPI, ref dpiX, ref dpiY);
                    }

                    // Negative edges are scaled by monitor DPI over system DPI, e.g. 96 over 144
                    // turns Left -1920 into -1280.
                    var dpiRatio = (double)dpiX / (double)dpiForSystem;

                    if (elementPositionPx.Left < 0)
                    {
                        elementPositionPx.Left = (int)(elementPositionPx.Left * dpiRatio);
                        elementPositionPx.Right = (int)(elementPositionPx.Right * dpiRatio);
                    }

                    if (elementPositionPx.Top < 0)
                    {
                        elementPositionPx.Top = (int)(elementPositionPx.Top * dpiRatio);
                        elementPositionPx.Bottom = (int)(elementPositionPx.Bottom * dpiRatio);
                    }
                }
            }

            // Integer midpoint of the element rectangle.
            User32.POINT elementMidpoint = new User32.POINT
            {
                X = (elementPositionPx.Left) + ((elementPositionPx.Right - elementPositionPx.Left) / 2),
                Y = (elementPositionPx.Top) + ((elementPositionPx.Bottom - elementPositionPx.Top) / 2)
            };

            User32.MONITORINFO monitorInfo = new User32.MONITORINFO { cbSize = (uint)Marshal.SizeOf(typeof(User32.MONITORINFO)) };
            User32.GetMonitorInfoW(elementMonitor, ref monitorInfo);

            // A midpoint outside the monitor's work area undocks the window to the top-right of
            // the work area with no offsets.
            if (elementMidpoint.X < monitorInfo.rcWork.Left || elementMidpoint.X > monitorInfo.rcWork.Right || elementMidpoint.Y > monitorInfo.rcWork.Bottom || elementMidpoint.Y < monitorInfo.rcWork.Top)
            {
                // Undock
                verticalOffset = 0;
                horizontalOffset = 0;
                positionPoint = new System.Windows.Point(monitorInfo.rcWork.Right, monitorInfo.rcWork.Top);
            }
            else
            {
                // Window under the element's midpoint; for Chrome its parent is used when one
                // exists.
                IntPtr elementHandleAtCenter = User32.WindowFromPoint(elementMidpoint);

                if (isChrome)
                {
                    // This window at the center of the Webelement is always a chrome widget, so find its parent window to get the real chrome window
                    IntPtr elementWindowParentAtCenter = User32.GetParent(elementHandleAtCenter);

                    if (elementWindowParentAtCenter != IntPtr.Zero)
                    {
                        elementHandleAtCenter = elementWindowParentAtCenter;
                    }
                }

                User32.RECT elementWindowAtCenterPx;
                User32.GetWindowRect(elementHandleAtCenter, out elementWindowAtCenterPx);

                // On 10 and later the window's own DPI is used; otherwise dpiX, which is 96 unless
                // it was set in the negative-coordinate branch.
                var elementWindowDpi = dpiX;
                if (osVersion.Major >= 10)
                {
                    elementWindowDpi = User32.GetDpiForWindow(elementHandleAtCenter);
                }

                var elementWindowScale = (double)elementWindowDpi / (double)dpiForSystem;

                // Half the scaled top bar, e.g. topBar 80 at scale 1.5 gives 60.
                verticalOffset = (int)(topBar * elementWindowScale / 2);

                // Dock
                horizontalOffset = -20;
                // Docked windows align their right edge 20 to the left of the target window's
                // right edge, at its top.
                positionPoint = new System.Windows.Point(elementWindowAtCenterPx.Right, elementWindowAtCenterPx.Top);
            }

            // Showing, query, positioning and the dismiss hook all run on the UI thread.
            Dispatcher.InvokeAsync(() =>
            {
                ExtensionWindow.Show();
                ExtensionWindow.SetVaultItemQuery(query);

                PositionWindowAtPoint(ExtensionWindow, positionPoint, horizontalOffset, verticalOffset);

                // Losing focus runs ClearWidgetAction, which fires any pending dismiss action.
                ExtensionWindow.Deactivated += ClearWidgetAction;

                ShowAndFocusExtension(ExtensionWindow);
            });
        }

        private void ShowAndFocusExtension(System.Windows.Window window)
        {
            // Shows and activates at once; the delayed click and focus follow on a later
            // dispatcher pass.
            window.Show();
            window.Activate();

            Dispatcher.InvokeAsync(async () =>
            {
                // Hacky required so the popup doesn't open behind the current active window
                await Task.Delay(100);

                // A synthetic click at (5,5) inside the window, followed by Focus.
                window.ClickInWindow(5, 5);
                window.Focus();
            });
        }

        /// <summary>
        /// Default parameters let this serve as an event handler and be called directly; any
        /// pending unlock action is dropped and the dismiss action fires at most once.
        /// </summary>
        private void ClearWidgetAction(object sender = null, EventArgs e = null)
        {
            UnlockActionQueued = null;
            DismissActionQueued?.Invoke();
            DismissActionQueued = null;
            ExtensionWindow.Closing -= ClearWidgetAction;
        }

        /// <summary>
        /// Aligns the window's right edge to point.X plus horizontalOffset and its top to point.Y
        /// plus verticalOffset, e.g. point (1000,200), offsets 25 and 10, width 300 give left 725
        /// and top 210.
        /// </summary>
        private void PositionWindowAtPoint(System.Windows.Window window, System.Windows.Point point, int horizontalOffset, int verticalOffset)
        {
            // Prepare and size window
            var wih = new WindowInteropHelper(window);
            IntPtr handle = wih.Handle;

            User32.GetWindowRect(handle, out User32.RECT rect);
            int widthEstimate = rect.Right - rect.Left;

            // The first move uses the current width as an estimate.
            User32.SetWindowPosition(wih.Handle, (int)point.X + horizontalOffset - widthEstimate, (int)point.Y + verticalOffset);

            User32.GetWindowRect(handle, out rect);

            // The width is measured again after the move; if it changed, the window is moved again
            // with the new width so the right edge lands on target.
            int widthDiscrepancy = (rect.Right - rect.Left) - widthEstimate;
            if (widthDiscrepancy != 0)
            {
                User32.SetWindowPosition(handle, (int)point.X + horizontalOffset - (rect.Right - rect.Left), (int)point.Y + verticalOffset);
            }

            // Adjust window position so it doesn't fall off the screen
            User32.GetWindowRect(handle, out rect);

            // Clamping uses the working area of the screen containing the target point, not the
            // one the window started on.
            Screen currentScreen = Screen.FromPoint(new DrawingPoint((int)point.X + horizontalOffset, (int)point.Y + verticalOffset));

            // Adjust for left and right sides of the screen
            if (rect.Left < currentScreen.WorkingArea.Left)
            {
                // A window sticking out left is moved to the left edge of the working area; one
                // sticking out right is pulled back so its right edge meets the area's right edge.
                User32.SetWindowPosition(handle, currentScreen.WorkingArea.X, rect.Top);
            }
            else if (rect.Right > currentScreen.WorkingArea.Right)
            {
                User32.SetWindowPosition(handle, currentScreen.WorkingArea.Right - (rect.Right - rect.Left), rect.Top);
            }

            // A top above the working area is moved down to the area's top.
            if (rect.Top < currentScreen.WorkingArea.Top)
            {
                User32.SetWindowPosition(handle, rect.Left, currentScreen.WorkingArea.Top);
            }
        }

        internal void ShowWidgetUI(System.Windows.Point mouse, string query, VaultItemType type)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // Created once; repeated calls reuse the open widget and only redo the click and
                // focus below.
                if (WidgetWindow == null)
                {
                    WidgetWindow = new WidgetWindow(new VaultItemQuery(query, type, false));
                    WidgetWindow.Loaded += (s, e) =>
                    {
                        Rectangle wa = Forms.Screen.FromPoint(new DrawingPoint((int)mouse.X, (int)mouse.Y)).WorkingArea;
                        // The widget opens above the field when the mouse is in the lower half of
                        // the working area: area Y 0, height 1080 and mouse Y 700 give 700 > 540,
                        // so above.
                        var aboveField = mouse.Y - wa.Y > wa.Height / 2.0;


                        // Opening above shifts the window 10 up instead of 10 down.
                        PositionWindowAtPoint(WidgetWindow, mouse, 25, 10 * (aboveField ? -1 : 1));

                        DpiScale dpiScale = VisualTreeHelper.GetDpi(WidgetWindow);
                        // The working area is converted from pixels to WPF units by the DPI scale,
                        // e.g. 1080 at scale 1.5 becomes 720.
                        var workingArea = new Rectangle((int)(wa.X / dpiScale.DpiScaleX), (int)(wa.Y / dpiScale.DpiScaleY), (int)(wa.Width / dpiScale.DpiScaleX), (int)(wa.Height / dpiScale.DpiScaleY));
                        // Free space below and above the widget's top; with area height 720 and
                        // Top 400, below is 320 and above is 400.
                        var maxHeightUnder = workingArea.Height - (WidgetWindow.Top - workingArea.Y);
                        var maxHeightAbove = WidgetWindow.Top - workingArea.Y;

                        WidgetWindow.IsAboveField = aboveField;
                        // MaxHeight keeps the widget inside the working area on the side it opens
                        // toward.
                        WidgetWindow.MaxHeight = WidgetWindow.IsAboveField ? maxHeightAbove : maxHeightUnder;
                    };

                    if (WidgetWindow != null)
                    {
                        WidgetWindow.Closed += WidgetWindow_Closed;
                    }

                    WidgetWindow?.Show();
                }

                // Queued again so the click runs after Show and Loaded have been processed.
                Dispatcher.InvokeAsync(() =>
                {
                    // Clicks 26 from the right edge, on the bottom row when opened above the field
                    // and on the top row otherwise.
                    WidgetWindow?.ClickInWindow((int)WidgetWindow.Width - 26, WidgetWindow.IsAboveField ? (int)WidgetWindow.Height - 1 : 0);

                    WidgetWindow?.Activate();
                    WidgetWindow?.Focus();
                });
            });
        }

        private void WidgetWindow_Closed(object sender, EventArgs e)
        {
            // Clearing the property lets the next ShowWidgetUI create a fresh widget.
            WidgetWindow.Closed -= WidgetWindow_Closed;
            WidgetWindow = null;
        }

        internal void ShowNewLoginItemPopup(LoginItem newItem)
        {
            // Invoke blocks the caller until the popup is shown on the UI thread.
            Dispatcher.Invoke(() =>
            {
                // A new popup each time; it is kept in no property, so CloseSensitiveWindows does
                // not close it.
                PopupWindow popup = new PopupWindow();
                popup.AddNewLogin(newItem);

                popup.Show();
                popup.Activate();
            });
        }

        internal void ShowUpdateLoginItemPopup(List<LoginItem> oldItems, LoginItem newItem)
        {
            Dispatcher.Invoke(() =>
            {
                // Same untracked popup as for new logins, listing the old items alongside the new
                // one.
                PopupWindow popup = new PopupWindow();
                popup.UpdateLogin(oldItems, newItem);

                popup.Show();
                popup.Activate();
            });
        }

        internal void ShowReportWindow(string details, string notes)
        {
            // Report windows are untracked, so each call opens another window.
            ReportWindow reportWindow = new ReportWindow(details, notes);
            reportWindow.Show();
            reportWindow.Activate();
        }

        internal void ShowAddNewDeviceWindow()
        {
            // Any open device window is closed and replaced by a new one.
            AddNewDeviceWindow?.Close();

            AddNewDeviceWindow = new AddNewDeviceWindow();
            AddNewDeviceWindow.Closed += AddNewDeviceWindow_Closed;
            AddNewDeviceWindow.Show();
            AddNewDeviceWindow.Activate();
        }

        private void AddNewDeviceWindow_Closed(object sender, EventArgs e)
        {
            // Unsubscribes and clears the property so the window can be collected.
            AddNewDeviceWindow.Closed -= AddNewDeviceWindow_Closed;
            AddNewDeviceWindow = null;
        }

        internal void ShowImportWindow(bool showSkipMessage)
        {
            // An open import window is reused, so showSkipMessage only takes effect when the
            // window is created.
            if (ImportWindow == null)
            {
                ImportWindow = new ImportWindow(showSkipMessage)
                {
                    Title = Strings.ImportWindowTitle
                };
                ImportWindow.Closed += (sender, args) =>
                {
                    ImportWindow = null;
                };
            }
            ImportWindow.Show();
            ImportWindow.Activate();
        }

        internal void ShowAddExtensionWindow()
        {
            if (AddExtensionWindow == null)
            {
                // An empty host window that gets its content page added below.
                AddExtensionWindow = new EmptyWindow
                {
                    Title = Strings.AddBrowserExtensions
                };

                var extensionPage = new SettingsAddExtensionPage();
                AddExtensionWindow.SetContent(extensionPage);

                AddExtensionWindow.Closed += (s, e) =>
                {
                    AddExtensionWindow = null;
                };
            }

            // Shown and activated whether newly created or already open.
            AddExtensionWindow.Show();
            AddExtensionWindow.Activate();
        }

        internal void ShowBackupKitWindow()
        {
            if (BackupKitWindow == null)
            {
                BackupKitWindow = new EmptyWindow
                {
                    Title = Strings.BackupKit
                };

                // The backup kit page reused from onboarding, built with true.
                var backupKitPage = new OnboardingBackupKit(true);
                BackupKitWindow.SetContent(backupKitPage);

                BackupKitWindow.Closed += (s, e) =>
                {
                    BackupKitWindow = null;
                };
            }

            // Shown and activated whether newly created or already open.
            BackupKitWindow.Show();
            BackupKitWindow.Activate();
        }

        internal void ShowExportWindow()
        {
            if (ExportWindow == null)
            {
                // Created once and reused until its Closed handler clears the property.
                ExportWindow = new ExportWindow();

                ExportWindow.Closed += (s, e) =>
                {
                    ExportWindow = null;
                };
            }

            ExportWindow.Show();
            ExportWindow.Activate();
        }

        internal void ShowSocialShareWindow()
        {
            if (SocialShareWindow == null)
            {
                // Owned by and centred over the client window as it is at creation time.
                SocialShareWindow = new EmptyWindow
                {
                    Owner = ClientWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                SocialShareWindow.Closed += (s, e) =>
                {
                    SocialShareWindow = null;
                };

                var socialSharePage = new SocialSharePage();
                // The page goes directly into the window's content frame rather than through
                // SetContent.
                SocialShareWindow.ContentFrame.Content = socialSharePage;
            }

            SocialShareWindow.Show();
            SocialShareWindow.Activate();
        }
        #endregion
    }
}
