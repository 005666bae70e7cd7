/*
 * Hosts the Burn bootstrapper application: Run records the instance and UI dispatcher, subscribes
 * to engine events, starts detection and then pumps the dispatcher until Exit shuts it down.
 * Detection callbacks arrive off the UI thread, so DetectPackageComplete marshals its work onto
 * UIDispatcher. There it picks a page for a new Shell window from the primary package state, the
 * bundle's platform and the current directory. Related-bundle detection stores its operation in a
 * field that the Absent case reads later. Uninstalling an obsolete package shows no window and
 * chains Plan, Apply and Exit through completion events.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows.Threading;
using ObroRia.Setup.UI.Services;
using ObroRia.Setup.UI.ViewModels;
using ObroRia.Setup.UI.Views;
using ObroRia.Setup.UI.Views.Prompt;
using System.Windows.Documents;
using ObroRia.Setup.UI.Assets;
using System.Security.Principal;

namespace ObroRia.Setup.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

    public class Bootstrapper : BootstrapperApplication
    {
        /// <summary>
        /// Last operation reported by related-bundle detection; if none was reported it keeps its
        /// default value, and the Absent case then falls through to the agreement page.
        /// </summary>
        RelatedOperation _operation;

        /// <summary>
        /// Captured at the start of Run; Hide, Show, Exit and the detection handler all post to it,
        /// so it must be set before any of them is called.
        /// </summary>
        public static Dispatcher UIDispatcher { get; private set; }

        public static Shell Shell => _shell;

        public static Prompt Prompt => _prompt;
        
        public static Bootstrapper Current => _current;

        public static bool IsAvailable => Current != null;

        /// <summary>
        /// Replaced by every CreateWindow call, so Shell refers to the most recently created
        /// window.
        /// </summary>
        static Shell _shell;
        static Prompt _prompt;

        static Bootstrapper _current;

        #region Window control

        /// <summary>
        /// Posts with BeginInvoke, so it can be called from the engine thread and returns before
        /// the window is actually hidden.
        /// </summary>
        public static void Hide()
        {
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                _shell.ShowInTaskbar = false;
                _shell.Hide();
            }));
        }

        public static void Show()
        {
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                Debug.WriteLine($"Show :: {_shell == null}");
                _shell.ShowInTaskbar = true;
                _shell.Show();
            }));
        }

        /// <summary>
        /// With no running bootstrapper (Current is null) only the WPF application shuts down;
        /// otherwise the dispatcher loop in Run is stopped and the engine gets the numeric
        /// ActionResult as its exit code.
        /// </summary>
        public static void Exit(ActionResult result)
        {
            if (IsAvailable)
            {
                UIDispatcher.InvokeShutdown();
                Current.Engine.Quit((int)result);
            }
            else
            {
                App.Current.Shutdown();
            }
        }

        #endregion

        protected override void Run()
        {
            _current = this;

            // Run executes on the thread that owns the windows, so that thread's dispatcher
            // becomes the UI dispatcher.
            UIDispatcher = Dispatcher.CurrentDispatcher;

            ResolveSource += Bootstrapper_ResolveSource;
            DetectPackageComplete += Bootstrapper_DetectPackageComplete;
            DetectRelatedBundle += Bootstrapper_DetectRelatedBundle;

            // Detection runs asynchronously; its events are handled while Dispatcher.Run below
            // pumps messages.
            Engine.Detect();

            // Blocks until Exit calls InvokeShutdown.
            Dispatcher.Run();

            Engine.Quit(0);
        }

        private void Bootstrapper_ResolveSource(object sender, ResolveSourceEventArgs e)
        {
            Logger.Log($"Bootstrapper_ResolveSource: {e.PayloadId} - {e.DownloadSource}");

            // A payload that has a download source is downloaded; any other payload gets Ok.
            if(!string.IsNullOrEmpty(e.DownloadSource))
            {
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download;
                return;
            }

            e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Ok;
        }
        private void Bootstrapper_DetectRelatedBundle(object sender, DetectRelatedBundleEventArgs e)
        {
            _operation = e.Operation;
        }

        private void Bootstrapper_DetectPackageComplete(object sender, DetectPackageCompleteEventArgs e)
        {
            // Only this package's completion drives the UI; completions of other packages are
            // ignored.
            string primaryPackageId = "ObroRia.Setup";

            if (e.PackageId != primaryPackageId)
            {
                return;
            }

            UIDispatcher.BeginInvoke(new Action(() =>
            {
                string platform = Bootstrapper.Current.Engine.StringVariables["Platform"];

                // Example: Platform "x86" on a 64-bit OS, or "x64" on a 32-bit OS, opens the
                // mismatch prompt and no Shell page is created.
                if ("x86".Equals(platform, StringComparison.CurrentCultureIgnoreCase) && Environment.Is64BitOperatingSystem ||
                    "x64".Equals(platform, StringComparison.CurrentCultureIgnoreCase) && !Environment.Is64BitOperatingSystem
                )
                {
                    OpenMismatchPrompt();
                    return;
                }

                switch (e.State)
                {
                    case PackageState.Present://Package Exists, So we display Uninstall/ Launch
                        // Both paths are lower-cased; a current directory under the Windows folder
                        // selects the uninstall page, and any other location the already-installed
                        // page.
                        string selfDirectory = Environment.CurrentDirectory.ToLower();

                        if (selfDirectory.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower()))
                        {
                            CreateWindow<UninstallView>();
                        }
                        else
                        {
                            CreateWindow<AlreadyInstalledView>();
                        }

                        Show();
                        break;
                    case PackageState.Obsolete://If Package has higher verison, we show Downgrade Available
                        // An uninstall launch runs without creating a window; any other action
                        // shows the downgrade page.
                        if (Command.Action == LaunchAction.Uninstall)
                        {
                            Execute(LaunchAction.Uninstall);
                        }
                        else
                        {
                            CreateWindow<DowngradeView>();
                            Show();
                        }
                        break;
                    case PackageState.Absent://If Package does not exist, we show the update/ install window
                        string directory = Environment.CurrentDirectory;

                        // A current directory under the 32-bit system folder resumes an install on
                        // the progress page; otherwise a major upgrade shows the update page, and
                        // anything else the agreement page.
                        if (directory.ToLower().StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86).ToLower()))
                        {
                            CreateWindow<InstallProgressView>().ResumeInstall();
                            Show();
                        }
                        else if (_operation == RelatedOperation.MajorUpgrade)
                        {
                            var shell = CreateWindow<UpdateView>();

                            // With an exact "-s" among the command-line arguments the window stays
                            // hidden and the update runs silently.
                            if (Environment.GetCommandLineArgs().Contains("-s"))
                            {
                                Hide();
                                shell.SilentUpdate();
                            }
                            else
                            {
                                Show();
                            }
                        }
                        else
                        {
                            CreateWindow<InstallAgreeView>();
                            Show();
                        }

                        break;
                    default:
                        CreateWindow<InstallAgreeView>();
                        Show();
                        break;
                }
            }));
        }

        /// <summary>
        /// Close exits with NotExecuted; the second button names the OS bitness (64 or 32) and
        /// opens the matching download, exiting only if starting it succeeds, while a failure is
        /// logged and the prompt stays open.
        /// </summary>
        private void OpenMismatchPrompt()
        {
            Prompt prompt = CreatePrompt<MessagePromptView>();

            prompt.ViewModel.Command1Text = Strings.Close;
            prompt.ViewModel.Command1 = new PromptViewModel.PromptCommand(() =>
            {
                Exit(ActionResult.NotExecuted);
            });
            prompt.ViewModel.Command2Text = string.Format(Assets.Strings.MismatchDownload, Environment.Is64BitOperatingSystem ? 64 : 32);
            prompt.ViewModel.Command2 = new PromptViewModel.PromptCommand(() =>
            {
                try
                {
                    // The architecture in the file name follows the running OS, not the Platform
                    // variable.
                    string endpoint = $"https://downloads.example/app/release/downloads/windows/ObroRia_{Current.Engine.VersionVariables["WixBundleVersion"]}_{(Environment.Is64BitOperatingSystem ? "x64" : "x86")}.exe";

                    Process.Start(endpoint);
                    Exit(ActionResult.NotExecuted);
                }
                catch (Exception ex)
                {
                    Logger.Log($"Error while opening download link: {ex}");
                }
            });
            prompt.ViewModel.Message = Strings.InstallationMismatch;

            UIDispatcher.BeginInvoke(new Action(() =>
            {
                prompt.Show();
            }));
        }

        /// <summary>
        /// Each call builds a new Shell, with its own MainViewModel, showing a page of type T.
        /// </summary>
        Shell CreateWindow<T>()
            where T : UserControl, new()
        {
            _shell = new Shell();
            _shell.Navigate<T>();

            return _shell;
        }

        /// <summary>
        /// Unlike CreateWindow, the prompt is not stored in a static field; the caller holds the
        /// only reference.
        /// </summary>
        public Prompt CreatePrompt<T>()
            where T : UserControl, new()
        {
            Prompt prompt = new Prompt();
            prompt.Navigate<T>();

            return prompt;
        }

        /// <summary>
        /// Plan is asynchronous; the chain continues in PlanComplete, which applies the plan, and
        /// ends in ApplyComplete, which exits.
        /// </summary>
        private void Execute(LaunchAction action)
        {
            PlanComplete += Bootstrapper_PlanComplete;
            ApplyComplete += Bootstrapper_ApplyComplete;
            Engine.Plan(action);
        }

        private void Bootstrapper_ApplyComplete(object sender, ApplyCompleteEventArgs e)
        {
            // A non-negative status counts as success, a negative one as failure.
            Exit(e.Status >= 0 ? ActionResult.Success : ActionResult.Failure);
        }

        private void Bootstrapper_PlanComplete(object sender, PlanCompleteEventArgs e)
        {
            if (e.Status >= 0)
            {
                // IntPtr.Zero passes no parent window handle to Apply.
                Engine.Apply(IntPtr.Zero);
            }
            else
            {
                Exit(ActionResult.Failure);
            }
        }
    }
}
