/*
 * Drives a bootstrapper setup UI through the install, resume, update and uninstall flows. Each
 * entry point records the launch action, subscribes a matching ExecuteMsiMessage handler and asks
 * the engine to Plan. Current_PlanComplete then calls Apply, and Current_ApplyComplete chooses
 * between a restart prompt, launching the app, a failure prompt or exiting. The view follows along
 * through InstallationProgress events and the growing UIMessage text, which are fed by MSI action
 * names and DispatcherTimer steps. Uninstall and Update also run a background loop that kills the
 * running app until apply succeeds.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using ObroRia.Setup.UI.Events;
using ObroRia.Setup.UI.Services;
using ObroRia.Setup.UI.Views.Prompt;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml.Linq;

namespace ObroRia.Setup.UI.ViewModels
{
    public class MainViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Install, ResumeInstall and Update all set this to Install, and Uninstall sets it to
        /// Uninstall. Current_ApplyComplete branches on it.
        /// </summary>
        private LaunchAction _currentAction;
        /// <summary>
        /// Set by Update and cleared by StartObroRia. While it is true, the kill loop re-shows the
        /// window and the -no-auto-start argument takes effect.
        /// </summary>
        private bool _isUpdating;
        /// <summary>
        /// Keeps the StartKillRBTask loop alive. It is read on a pool thread, and only the success
        /// branch of Current_ApplyComplete clears it.
        /// </summary>
        private bool _killingProcesses;
        /// <summary>
        /// Last percentage sent, replayed by the kill loop after it re-shows the window.
        /// </summary>
        private int _currentPercentage;
        /// <summary>
        /// Set by the restart prompt's button and read by Current_Shutdown.
        /// </summary>
        private bool _shouldRestart;
        private bool _cancelCurrentProgress;
        private string _installPath;
        /// <summary>
        /// Set when an uninstall apply succeeds. SimulateUnistall holds at its last step until it
        /// is true.
        /// </summary>
        private bool _isFinishedUninstall;
        private bool _isUninstalled;
        /// <summary>
        /// Counts PublishProduct messages during an update. The first four map to 50, 60, 80 and 95
        /// percent, and later ones only increment the count.
        /// </summary>
        private int _publishProductCount;

        public event EventHandler<InstallationEventArgs> InstallationProgress;

        /// <summary>
        /// Records the percentage before notifying, so StartKillRBTask can resend it later. With no
        /// subscribers, only the record happens.
        /// </summary>
        protected void RaiseInstallationProgress(int percentage, TimeSpan duration)
        {
            _currentPercentage = percentage;
            InstallationProgress?.Invoke(this, new InstallationEventArgs(percentage, duration));
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the property name when a setter calls this without an
        /// argument.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only Cancel writes this, and only the value true. Once set, it silences message
        /// handlers, timers and the next engine Progress callback.
        /// </summary>
        public bool CancelCurrentProgress
        {
            get
            {
                return _cancelCurrentProgress;
            }
            set
            {
                if (value != _cancelCurrentProgress)
                {
                    _cancelCurrentProgress = value;
                    RaisePropertyChanged(nameof(CancelCurrentProgress));
                }
            }
        }

        /// <summary>
        /// Lazily defaults to the engine's ProgramFiles6432Folder variable with a fixed folder name
        /// appended, which needs Bootstrapper.Current. Because the getter treats "" like null,
        /// assigning "" brings the default back on the next read.
        /// </summary>
        public string InstallPath
        {
            get
            {
                if (string.IsNullOrEmpty(_installPath))
                {
                    string programFilesPath = Bootstrapper.Current.Engine.StringVariables["ProgramFiles6432Folder"];
                    _installPath = Path.Combine(programFilesPath, "ObroRia");
                }
                return _installPath;
            }
            set
            {
                if (value != _installPath)
                {
                    _installPath = value;
                    RaisePropertyChanged(nameof(InstallPath));
                    RaisePropertyChanged(nameof(SpaceAvailable));
                }
            }
        }

        public bool IsUninstalled
        {
            get
            {
                return _isUninstalled;
            }
            set
            {
                if (value != _isUninstalled)
                {
                    _isUninstalled = value;
                    RaisePropertyChanged(nameof(IsUninstalled));
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from the drive named by the first character of InstallPath, so
        /// that path must begin with a drive letter. Free bytes are divided by 1024^3 and rounded
        /// to two places: 53687091200 bytes gives "50GB".
        /// </summary>
        public string SpaceAvailable
        {
            get
            {
                var root = new DriveInfo(InstallPath.First().ToString());
                double gb = root.AvailableFreeSpace / 1073741824.00;
                return Math.Round(gb, 2) + "GB";
            }
        }

        public string Version
        {
            get
            {
                // Without a bootstrapper, the text is "Version Debug".
                string version = Bootstrapper.IsAvailable ? Bootstrapper.Current.Engine.VersionVariables["WixBundleVersion"].ToString() : "Debug";
                return "Version " + version;
            }
        }

        public string AlreadyInstalled
        {
            get
            {
                return string.Format(Assets.Strings.AlreadyInstalled, Version);
            }
        }

        /// <summary>
        /// Starts empty. SendUIMessage only ever appends to it, so the view shows every message so
        /// far, one per line.
        /// </summary>
        private string _uiMessage = "";
        public string UIMessage
        {
            get
            {
                return _uiMessage;
            }
            set
            {
                if (value != _uiMessage)
                {
                    _uiMessage = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Stays "debug" until LoadPackageInfo overwrites it from the bundle data.
        /// </summary>
        private string _spaceRequired = "debug";
        public string SpaceRequired
        {
            get
            {
                return _spaceRequired;
            }
            set
            {
                if (value != _spaceRequired)
                {
                    _spaceRequired = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Engine events are wired and package data loaded only when a bootstrapper is present. A
        /// view model built without one has no engine behaviour and keeps its placeholder values.
        /// </summary>
        public MainViewModel()
        {
            if (Bootstrapper.IsAvailable)
            {
                Bootstrapper.Current.PlanComplete += Current_PlanComplete;
                Bootstrapper.Current.ApplyComplete += Current_ApplyComplete;
                Bootstrapper.Current.Progress += Current_Progress;
                Bootstrapper.Current.ResolveSource += Current_ResolveSource;

                LoadPackageInfo();
                Services.Logger.Log("Current directory " + Environment.CurrentDirectory);
            }
        }

        /// <summary>
        /// Any download source moves progress to 40 percent. e.Result is left as the engine
        /// supplied it.
        /// </summary>
        private void Current_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.DownloadSource))
            {
                RaiseInstallationProgress(40, TimeSpan.FromMinutes(5));
            }
        }

        /// <summary>
        /// After Cancel, the next callback answers Cancel and unsubscribes itself, so the cancel is
        /// sent only once. When apply then fails, Current_ApplyComplete sees the flag and exits
        /// without a prompt.
        /// </summary>
        private void Current_Progress(object sender, ProgressEventArgs e)
        {
            if (CancelCurrentProgress)
            {
                Bootstrapper.Current.Progress -= Current_Progress;
                e.Result = Result.Cancel;
            }
        }

        /// <summary>
        /// All work is marshalled onto the UI dispatcher, and a non-negative status means success.
        /// On success, an uninstall only flags completion for SimulateUnistall, a required restart
        /// raises a prompt, and otherwise progress reaches 100, an install launches the app and the
        /// bootstrapper exits. On failure, progress resets to 0 and a prompt appears, unless the
        /// user cancelled.
        /// </summary>
        private void Current_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
            {
                Services.Logger.Log($"Current_ApplyComplete: Status {e.Status}");
                if (e.Status >= 0)
                {
                    // Stops the kill loop first. Otherwise the app launched below would be killed
                    // on the loop's next pass.
                    _killingProcesses = false;
                    if (_currentAction != LaunchAction.Uninstall)
                    {
                        if (e.Restart == ApplyRestart.RestartRequired)
                        {
                            Prompt prompt = Bootstrapper.Current.CreatePrompt<MessagePromptView>();
                            prompt.ViewModel.Message = Assets.Strings.RestartRequired;
                            prompt.ViewModel.Command2Text = Assets.Strings.Restart;
                            prompt.ViewModel.Command2 = new PromptViewModel.PromptCommand(() =>
                            {
                                _shouldRestart = true;
                                Exit(ActionResult.Success);
                                return;
                            });

                            // Queued again on the dispatcher, so the prompt is shown after this
                            // callback has returned.
                            Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
                            {
                                prompt.Show();
                            }));
                            // Subscribed only on this path, so Current_Shutdown can turn the exit
                            // into a restart once the user picks Restart.
                            Bootstrapper.Current.Shutdown += Current_Shutdown;
                        }
                        else
                        {
                            RaiseInstallationProgress(100, TimeSpan.FromMilliseconds(500));
                            // ResumeInstall and Update also plan Install, so they launch the app
                            // too.
                            if (_currentAction == LaunchAction.Install)
                            {
                                // A background start needs both an update in progress and the
                                // flag. Update run with -no-auto-start passes "--background",
                                // while a plain install passes "".
                                bool noAutoStart = _isUpdating && Environment.GetCommandLineArgs().Contains("-no-auto-start");
                                StartObroRia(noAutoStart ? "--background" : "");
                            }
                            Exit(ActionResult.Success);
                        }
                    }
                    else
                    {
                        // No exit here. SimulateUnistall's timer sees this flag and finishes the
                        // visible sequence.
                        _isFinishedUninstall = true;
                    }
                }
                else
                {
                    RaiseInstallationProgress(0, TimeSpan.FromMilliseconds(500));
                    // The flag tells a user cancel apart from a real failure, and a cancel exits
                    // straight away with Failure.
                    if (!CancelCurrentProgress)
                    {
                        Prompt prompt = Bootstrapper.Current.CreatePrompt<MessagePromptView>();
                        prompt.ViewModel.Command1Text = Assets.Strings.Close;
                        prompt.ViewModel.Command1 = new PromptViewModel.PromptCommand(() =>
                        {
                            Exit(ActionResult.Failure);
                            return;
                        });
                        prompt.ViewModel.Message = Assets.Strings.InstallationFailed;
                        Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
                        {
                            prompt.Show();
                        }));
                    }
                    else
                    {
                        Exit(ActionResult.Failure);
                    }
                }
            }));
        }

        /// <summary>
        /// Unsubscribes itself, then asks for a restart only if the user chose Restart. Otherwise
        /// e.Result is left untouched.
        /// </summary>
        private void Current_Shutdown(object sender, ShutdownEventArgs e)
        {
            Bootstrapper.Current.Shutdown -= Current_Shutdown;
            if (_shouldRestart)
            {
                e.Result = Result.Restart;
            }
        }

        /// <summary>
        /// Apply starts only when planning succeeded, and a failed plan leads to nothing further in
        /// this class. IntPtr.Zero is passed as the parent window handle.
        /// </summary>
        private void Current_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
            {
                if (e.Status >= 0)
                {
                    Bootstrapper.Current.Engine.Apply(IntPtr.Zero);
                }
            }));

        }

        /// <summary>
        /// The handler and the CustomInstallFolder and BootstrapperPath variables are set before
        /// Plan, because Plan leads into Apply through Current_PlanComplete. After ten seconds, a
        /// timer adds a second message and stops, unless the user has cancelled.
        /// </summary>
        public void Install()
        {
            Services.Logger.Log($"Install");

            _currentAction = LaunchAction.Install;
            Bootstrapper.Current.ExecuteMsiMessage += Install_ExecuteMsiMessage;
            Bootstrapper.Current.Engine.StringVariables["CustomInstallFolder"] = InstallPath;
            Bootstrapper.Current.Engine.StringVariables["BootstrapperPath"] = GetBootstrapperPath();

            Bootstrapper.Current.Engine.Plan(_currentAction);
            SendUIMessage(Assets.Strings.InstallUnboxingBear);

            RaiseInstallationProgress(40, TimeSpan.FromSeconds(15));

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(10);
            dt.Tick += (s, e) =>
            {
                if (!CancelCurrentProgress)
                {
                    SendUIMessage(Assets.Strings.InstallBrushingFur);
                    dt.Stop();
                }
            };
            dt.Start();
        }

        /// <summary>
        /// Replans an install without setting CustomInstallFolder or BootstrapperPath and without
        /// status messages. Progress jumps to 40 percent with a zero duration.
        /// </summary>
        public void ResumeInstall()
        {
            Services.Logger.Log($"Resuming Install");

            _currentAction = LaunchAction.Install;
            Bootstrapper.Current.ExecuteMsiMessage += Install_ExecuteMsiMessage;

            Bootstrapper.Current.Engine.Plan(_currentAction);
            RaiseInstallationProgress(40, TimeSpan.FromSeconds(0));
        }

        /// <summary>
        /// The cancel check runs before marshalling. The first data field names the MSI action or
        /// file: "INSTALL" moves progress to 80 percent and the app executable moves it to 95.
        /// Anything else is only logged.
        /// </summary>
        private void Install_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (!CancelCurrentProgress)
            {
                Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Data.Count > 0)
                    {
                        switch (e.Data[0])
                        {
                            case "INSTALL":
                                RaiseInstallationProgress(80, TimeSpan.FromSeconds(10));
                                SendUIMessage(Assets.Strings.InstallCleaningPaws);
                                break;
                            case "ObroRia.App.exe":
                                RaiseInstallationProgress(95, TimeSpan.FromSeconds(3));
                                SendUIMessage(Assets.Strings.InstallTellingSecret);
                                break;
                            case "LaunchObroRia":
                                break;
                        }

                        Services.Logger.Log("MSI: " + e.Data[0]);
                    }
                }));
            }
        }

        /// <summary>
        /// Starts killing app processes before planning, so the app is not running while files are
        /// removed. Messages and progress begin only once the handler sees INSTALL.
        /// </summary>
        public void Uninstall()
        {
            Services.Logger.Log($"Uninstall");

            StartKillRBTask();

            _currentAction = LaunchAction.Uninstall;
            Bootstrapper.Current.ExecuteMsiMessage += Uninstall_ExecuteMsiMessage;

            Bootstrapper.Current.Engine.Plan(_currentAction);
        }

        /// <summary>
        /// Only the INSTALL action matters here, and it starts the timed SimulateUnistall sequence.
        /// Every message that carries data is logged.
        /// </summary>
        private void Uninstall_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (!CancelCurrentProgress)
            {
                Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Data.Count > 0)
                    {
                        string data0 = e.Data[0];
                        if (data0 == "INSTALL")
                        {
                            SimulateUnistall();
                        }

                        Services.Logger.Log("MSI: " + e.Data[0]);
                    }
                }));
            }
        }

        /// <summary>
        /// A 1.5-second timer shows pages 0 to 3 at 20, 50, 82 and 95 percent, on the ticks at 1.5,
        /// 3, 4.5 and 6 seconds. Page 4 re-checks _isFinishedUninstall on each later tick. Only
        /// once it is set does the page show 100 percent, stop the timer and set IsUninstalled.
        /// </summary>
        private void SimulateUnistall()
        {
            int page = 0;

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1.5);
            dt.Tick += (s, e) =>
            {
                if (!CancelCurrentProgress)
                {
                    switch (page++)
                    {
                        case 0:
                            SendUIMessage(Assets.Strings.UninstallBearFur);
                            RaiseInstallationProgress(20, TimeSpan.FromSeconds(15));
                            break;
                        case 1:
                            RaiseInstallationProgress(50, TimeSpan.FromSeconds(5));
                            SendUIMessage(Assets.Strings.UninstallCallsLate);
                            break;
                        case 2:
                            RaiseInstallationProgress(82, TimeSpan.FromSeconds(2.5));
                            SendUIMessage(Assets.Strings.UninstallGoingOut);
                            break;
                        case 3:
                            RaiseInstallationProgress(95, TimeSpan.FromSeconds(2));
                            SendUIMessage(Assets.Strings.UninstallEyesMeet);
                            break;
                        case 4:
                            if (_isFinishedUninstall)
                            {
                                RaiseInstallationProgress(100, TimeSpan.FromSeconds(0.1));
                                // An empty message appends only a newline, leaving a blank line
                                // before the final text.
                                SendUIMessage("");
                                SendUIMessage(Assets.Strings.UninstallErased);
                                dt.Stop();
                                IsUninstalled = true;
                            }
                            else
                            {
                                // Undoes the page++ increment, so the next tick lands on case 4
                                // again.
                                page--;
                            }
                            break;
                    }
                }
            };

            dt.Start();
        }

        /// <summary>
        /// _isUpdating is set before the kill loop starts, so that loop can re-show the window. If
        /// the registry records no folder, InstallPath gets "" and its getter falls back to the
        /// default. After Plan, one timer raises 40 percent at one second. Another adds messages at
        /// ten seconds, including a framework notice when the check fails.
        /// </summary>
        public void Update()
        {
            Services.Logger.Log($"Update");

            _isUpdating = true;
            StartKillRBTask();

            InstallPath = GetCurrentInstallPath();
            SaveConfigurationFiles();
            _currentAction = LaunchAction.Install;

            Bootstrapper.Current.ExecuteMsiMessage += Update_ExecuteMsiMessage;
            Bootstrapper.Current.Engine.StringVariables["CustomInstallFolder"] = InstallPath;
            Bootstrapper.Current.Engine.StringVariables["BootstrapperPath"] = GetBootstrapperPath();

            Bootstrapper.Current.Engine.Plan(_currentAction);

            SendUIMessage(Assets.Strings.UpdateTestingMemory);

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += (s, e) =>
            {
                RaiseInstallationProgress(40, TimeSpan.FromSeconds(15));
                dt.Stop();
            };
            dt.Start();

            DispatcherTimer dt2 = new DispatcherTimer();
            dt2.Interval = TimeSpan.FromSeconds(10);
            dt2.Tick += (s, e) =>
            {
                if (!CancelCurrentProgress)
                {
                    SendUIMessage(Assets.Strings.UpdateFlossingBearTeeth);
                    if (!IsFramework45Installed())
                    {
                        SendUIMessage(Assets.Strings.UpdateFramework);
                    }
                    dt2.Stop();
                }
            };
            dt2.Start();
        }

        /// <summary>
        /// Reads the Release value under the NDP v4 Full key and compares it with a fixed
        /// threshold. A missing key or value throws while being read or unboxed, and the catch
        /// turns that into false.
        /// </summary>
        private bool IsFramework45Installed()
        {
            try
            {
                using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
                {
                    return (int)ndpKey.GetValue("Release") >= 378389;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Each PublishProduct message advances one step through _publishProductCount,
        /// RollbackCleanup sets 100 percent, and LaunchEvdaLix hides the window. If the app appears
        /// while the shell is out of the taskbar, the kill loop kills it and shows the window
        /// again.
        /// </summary>
        private void Update_ExecuteMsiMessage(object sender, ExecuteMsiMessageEventArgs e)
        {
            if (!CancelCurrentProgress)
            {
                Bootstrapper.UIDispatcher.BeginInvoke(new Action(() =>
                {
                    if (e.Data.Count > 0)
                    {
                        switch (e.Data[0])
                        {
                            case "PublishProduct":
                                if (_publishProductCount == 0)
                                {
                                    RaiseInstallationProgress(50, TimeSpan.FromSeconds(2));
                                    SendUIMessage(Assets.Strings.UpdateCrackingPaw);
                                }
                                else if (_publishProductCount == 1)
                                {

                                    RaiseInstallationProgress(60, TimeSpan.FromSeconds(2));
                                    SendUIMessage(Assets.Strings.UpdateWhisperingCompliments);
                                }
                                else if (_publishProductCount == 2)
                                {
                                    RaiseInstallationProgress(80, TimeSpan.FromSeconds(2));
                                    SendUIMessage(Assets.Strings.UpdatingFirmBear);
                                }
                                else if (_publishProductCount == 3)
                                {
                                    RaiseInstallationProgress(95, TimeSpan.FromSeconds(2));
                                    SendUIMessage(Assets.Strings.UpdateRemovingBugs);
                                }
                                _publishProductCount++;
                                break;

                            case "RollbackCleanup":
                                RaiseInstallationProgress(100, TimeSpan.FromSeconds(2));
                                break;
                            case "LaunchEvdaLix":
                                Bootstrapper.Hide();
                                break;
                        }

                        Services.Logger.Log("MSI: " + e.Data[0]);
                    }
                }));
            }
        }

        /// <summary>
        /// Only raises the flag and resets progress. The engine is told to stop by Current_Progress
        /// on its next callback.
        /// </summary>
        public void Cancel()
        {
            Services.Logger.Log($"Cancel");

            CancelCurrentProgress = true;
            RaiseInstallationProgress(0, TimeSpan.FromSeconds(10));
        }

        /// <summary>
        /// Defers Bootstrapper.Exit by one second through a DispatcherTimer on the calling thread's
        /// dispatcher. It must therefore be called on a thread with a running dispatcher, such as
        /// the UI thread.
        /// </summary>
        public void Exit(ActionResult result)
        {
            Services.Logger.Log($"Exit: {result}");

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);
            dt.Tick += (s, args) =>
            {
                Bootstrapper.Exit(result);
                dt.Stop();
            };
            dt.Start();
        }

        /// <summary>
        /// Takes the first element in BootstrapperApplicationData.xml, beside the executing
        /// assembly, whose Package attribute names the setup package. InstalledSize is divided by
        /// 1024^2, so 157286400 gives "150MB". A missing file, element or attribute throws out of
        /// the constructor.
        /// </summary>
        private void LoadPackageInfo()
        {
            string appDataXmlFile = "BootstrapperApplicationData.xml";
            var rbCustomSetupData = XDocument.Load(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\" + appDataXmlFile);
            var rbSetupPackage = rbCustomSetupData.Descendants().FirstOrDefault(e => e.Attribute("Package") != null && e.Attribute("Package").Value == "ObroRia.Setup");

            SpaceRequired = Math.Round((double.Parse(rbSetupPackage.Attribute("InstalledSize").Value)) / 1048576) + "MB";
        }

        private void SaveConfigurationFiles()
        {
        }

        /// <summary>
        /// Kills once synchronously, then polls every 10 ms on a pool thread. When a kill happens
        /// during an update and the shell is absent from the taskbar, it shows the window through a
        /// blocking Invoke. It then resends the last percentage over 3 seconds.
        /// </summary>
        private void StartKillRBTask()
        {
            _killingProcesses = true;
            KillRB();
            Task.Run(async () =>
            {
                while (_killingProcesses)
                {
                    if (KillRB())
                    {
                        Bootstrapper.UIDispatcher.Invoke(new Action(() =>
                        {
                            if (_isUpdating && !Bootstrapper.Shell.ShowInTaskbar)
                            {
                                Bootstrapper.Show();
                                RaiseInstallationProgress(_currentPercentage, TimeSpan.FromMilliseconds(3000));
                            }
                        }));
                    }
                    await Task.Delay(10);
                }
            });
        }

        /// <summary>
        /// Matches by process name, which has no .exe extension. Win32, invalid-operation and
        /// not-supported errors from Kill are logged and skipped, and other exceptions propagate.
        /// Count re-runs the lazy query, so the result reflects the process list at that moment.
        /// </summary>
        private bool KillRB()
        {
            var processList = Process.GetProcesses().Where(p => p.ProcessName == "ObroRia.App");
            foreach (var p in processList)
            {
                Services.Logger.Log("Killing " + p.ProcessName);

                try
                {
                    p.Kill();
                }
                catch (Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is System.InvalidOperationException || ex is System.NotSupportedException)
                {
                    Services.Logger.Log(ex.ToString());
                }
            }
            return processList.Count() > 0;
        }

        /// <summary>
        /// Appends rather than replaces: after "A", sending "B" leaves "A\nB\n".
        /// </summary>
        private void SendUIMessage(string message)
        {
            UIMessage = UIMessage + message + "\n";
            Services.Logger.Log(message);
        }

        /// <summary>
        /// Builds CommonApplicationData\Package Cache\&lt;provider key&gt;\&lt;OutputName&gt;. On
        /// any failure it logs and returns "", and callers still store that in the BootstrapperPath
        /// variable.
        /// </summary>
        private string GetBootstrapperPath()
        {
            try
            {
                string programfilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return $"{programfilesFolder}\\Package Cache\\{GetBootstrapperId()}\\{Bootstrapper.Current.Engine.StringVariables["OutputName"]}";
            }
            catch (Exception e)
            {
                Services.Logger.Log("Error GetBootstrapperPath: " + e.Message);
            }
            return "";
        }

        private string GetBootstrapperId()
        {
            return Bootstrapper.Current.Engine.StringVariables["WixBundleProviderKey"].ToString();
        }

        /// <summary>
        /// Clears _isUpdating first. The executable comes from InstallPath, while the working
        /// directory is the registry value, which is "" when none is recorded. A missing executable
        /// means nothing starts, and exceptions are logged, not thrown.
        /// </summary>
        public void StartObroRia(string args = "")
        {
            try
            {
                _isUpdating = false;
                Services.Logger.Log("StartObroRia");

                string currentInstallPath = GetCurrentInstallPath();
                string rbProcessPath = Path.Combine(InstallPath, "ObroRia.App.exe");

                if (File.Exists(rbProcessPath))
                {
                    System.Diagnostics.ProcessStartInfo start = new ProcessStartInfo(rbProcessPath, args);
                    start.WorkingDirectory = currentInstallPath;
                    var process = Process.Start(start);
                    process.Exited += (s, e) =>
                    {
                        Services.Logger.Log("process " + process.ProcessName + " exited!");
                    };

                    Services.Logger.Log("process " + process.ProcessName + " started!");
                }
            }
            catch (Exception ex)
            {
                Services.Logger.Log("Error StartObroRia: " + ex.Message);
            }
        }

        /// <summary>
        /// Uses the 64-bit registry view on a 64-bit OS and the 32-bit view otherwise, then reads
        /// InstallFolder. A missing key or value gives "".
        /// </summary>
        public string GetCurrentInstallPath()
        {
            Microsoft.Win32.RegistryKey localMachine;
            if (Environment.Is64BitOperatingSystem)
            {
                localMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64);
            }
            else
            {
                localMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32);
            }

            Microsoft.Win32.RegistryKey installPathKey = localMachine.OpenSubKey("SOFTWARE\\ObroRia");
            if (installPathKey != null)
            {
                object currentInstallPath = installPathKey.GetValue("InstallFolder");
                if (currentInstallPath != null)
                {
                    return currentInstallPath.ToString();
                }
            }
            return "";
        }
    }
}
