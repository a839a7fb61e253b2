/*
 * Starts and stops a WPF host around the shared Runtime: the constructor prepares rendering, the
 * search path, power settings and appInfo, and Startup then parses arguments, enforces a single
 * instance, brings the runtime up behind a splash screen and applies post-start options. Exit
 * hands the application exit code to HaltRuntime, which tears the runtime down and then acts on
 * the restart and shutdown codes. The static fields appInfo, runtime, isRuntimeInited and mutex
 * are shared state across these steps. Any failure along the way is reported through
 * GlobalExceptionHandler instead of escaping.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LuaNet;
using Bravevia.Phoenix.Authentication;
using Bravevia.Phoenix.Framework;
using Bravevia.Phoenix.LogService;
using System.Timers;
using Bravevia.Phoenix.Localization;
using Startup.SplashScreen;

namespace Startup
{ /// <summary>
    /// Bootstrapper 显示提供 Phoenix 应用程序所需的额外应用程序逻辑的挂钩。专门处理剩下的应用程序细节。
    /// </summary>
    public abstract class Bootstrapper
    {
        /// <summary>
        /// Exit codes that HaltRuntime checks after teardown; any other code just lets the process
        /// end.
        /// </summary>
        public const int RESTART_SOFT_CODE = 1101;
        public const int SHUTDOWN_COMPUTER_CODE = 1102;
        public const int RESTART_COMPUTER_CODE = 1103;
        public const int RESTART_NCTUNE_CODE = 1104;

        /// <summary>
        /// Created in the constructor; Startup, DealLastProcess and HaltRuntime read ProcessName
        /// and ExeFilePath from it, so they depend on the constructor having run first.
        /// </summary>
        internal static ApplicationInfo appInfo;

        protected static Runtime runtime;

        /// <summary>
        /// Set only after runtime.Launch returns, so HaltRuntime skips Terminate and Dispose if
        /// startup failed before that point.
        /// </summary>
        protected static bool isRuntimeInited;

        private const int CLIPBOARD_COPY_CODE = unchecked((int)0x80004005);

        private const int CLIPBOARD_PASTE_CODE = unchecked((int)0x800401D0);

        /// <summary>
        /// Held in a static field so the named mutex stays referenced for the life of the process
        /// and a second instance keeps seeing it as existing.
        /// </summary>
        private static Mutex mutex;
        protected Uri iconUri;


        protected Bootstrapper()
        {
            try
            {
                // Set up first so that failures in the later steps of this constructor can be
                // passed to HandleException.
                GlobalExceptionHandler.Initialize();

                // The tier value is kept in the high word of RenderCapability.Tier; below tier 2
                // the process switches to software rendering.
                if (RenderCapability.Tier >> 16 < 2)
                {
                    RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;
                }
                SetProcessEnvironment();

                // Requests that both the system and the display stay awake until ResetSleepTimer
                // runs during HaltRuntime.
                PreventSleep(true);

                appInfo = new ApplicationInfo();
                G.AddObject("AppInfo", appInfo);
                runtime = Runtime.Instance;

                LUA_CLR.RegistFunctionsWithTag(Runtime.Instance.MainLua, typeof(SplashScreenHandler), "SplashScreenHandler");
            }
            catch (Exception e)
            {
                // Constructor errors are reported, not rethrown, so Startup still runs and may
                // meet a null appInfo or runtime.
                GlobalExceptionHandler.HandleException(new ExceptionInfo(e, "Bootstrapper Exception", true));
            }
        }

        [Obsolete("此接口在语义上不准确，已经修改为Startup")]
        public virtual void Run(StartupEventArgs e)
        {
            // Kept as a plain pass-through so older callers get the same behaviour as Startup.
            Startup(e);
        }
        private IExceptionHandler wpfExceptionHandler;


        public virtual void Startup(StartupEventArgs e)
        {
            try
            {
                // Attach user custom exception handler when application initialize.
                wpfExceptionHandler = new WPFExceptionHandler();
                // Attached before argument parsing so errors raised from here on go through the
                // WPF handler; HaltRuntime detaches it.
                GlobalExceptionHandler.Attach(wpfExceptionHandler);

                // A null e skips argument handling altogether; PreArgs returning false ends the
                // application with code -1.
                if (e != null && !PreArgs(e.Args))
                {
                    Application.Current.Shutdown(-1);

                    return;
                }

                bool createdNew;
                // createdNew is false when another process already owns the name, which is the
                // single-instance check.
                mutex = new Mutex(false, "SingletonPhoenixAppMutex", out createdNew);
                if (!createdNew)
                {
                    //已经有一个实例在运行
                    CustomMessageBox.ShowOK(
                        Localizer.LS("Startup.AnotherSameAppIsRunning", "另一个应用程序实例正在运行！"),
                        appInfo.ProcessName,
                        Localizer.LS("Startup.OK", "确定"),
                        MessageBoxImage.Warning);
                    Application.Current.Shutdown(-1);

                    return;
                }
                SplashScreenHandler.Start();
                SplashScreenHandler.ChangeSplashText(string.Format("{0} Is Starting ...", appInfo.ProcessName));
                Log.Information(string.Format(Localizer.LS("Startup.StartNcStudio", "{0}启动"), appInfo.ProcessName), null);

                // Runs the runtime's Create, Initialize and Launch stages; the splash text and
                // progress change around each stage.
                InitRuntime();

                SplashScreenHandler.ChangeSplashText("Init Icon ...");
                InitIcon();

                SplashScreenHandler.ChangeSplashText("PostAtgs ...");
                // PostArgs runs only after the runtime is up, because CollectData looks up a type
                // from the runtime's assembly.
                if (e != null)
                {
                    PostArgs(e.Args);
                }
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.HandleException(new ExceptionInfo(ex, "Start Exception", true));
            }
            finally
            {
                // The finally block also runs after the early returns above, so a main window is
                // guaranteed and the splash screen is stopped even when startup is abandoned.
                CheckCurrentWindow();
                // Setting ShowActivated to false and then calling Activate brings forward the
                // window already created instead of relying on the state it was shown with.
                Application.Current.MainWindow.ShowActivated = false;
                Application.Current.MainWindow.Activate();

                SplashScreenHandler.Stop();
            }
        }

        public void Exit(ExitEventArgs e)
        {
            // The exit code is passed on so that HaltRuntime can decide whether to restart the
            // program, run NcTune or power off the machine.
            HaltRuntime(e.ApplicationExitCode);
        }

        protected virtual void InitRuntime()
        {
            // Makes repeated calls harmless; once the runtime has launched, later calls return at
            // once.
            if (isRuntimeInited)
            {
                return;
            }
            SplashScreenHandler.ChangeProgress(0);
            SplashScreenHandler.ChangeSplashText("Initialize Application ...");

            runtime.Application = new WPFApplication();
            runtime.Create();
            SplashScreenHandler.ChangeSplashText("Initialize Runtime ...");

            runtime.Initialize();
            SplashScreenHandler.ChangeSplashText("Launch Runtime ...");

            runtime.Launch();
            // Set only after all three stages succeed, so an exception in Create, Initialize or
            // Launch leaves it false.
            isRuntimeInited = true;
            SplashScreenHandler.ChangeProgress(100);
        }


        protected virtual void HaltRuntime(int exitCode)
        {
            try
            {
                // Clears the keep-awake request made in the constructor, even when the runtime
                // never started.
                ResetSleepTimer();
                if (!isRuntimeInited)
                {
                    // Returning inside try still runs the finally block, so restart and shutdown
                    // codes are honoured even if the runtime never initialized.
                    return;
                }
                Runtime.Instance.Terminate();
                Runtime.Instance.Dispose();

                // Detach user custom exception handler when application shutdown.
                GlobalExceptionHandler.Detach(wpfExceptionHandler);
            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.HandleException(new ExceptionInfo(ex, "Exit Exception", true));
            }
            finally
            {
                // The codes are checked in this order; at most one action runs, and any other code
                // does nothing here.
                if (exitCode == RESTART_SOFT_CODE)
                {
                    RestartSoft(appInfo.ProcessName, appInfo.ExeFilePath);
                }
                else if (exitCode == RESTART_NCTUNE_CODE)
                {
                    // The same restart path as for the program itself, but pointed at NcTune.exe
                    // in the base directory.
                    RestartSoft(NCTUNE, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NcTune.exe"));
                }
                else if (exitCode == SHUTDOWN_COMPUTER_CODE)
                {
                    ShutDownComputer();
                }
                else if (exitCode == RESTART_COMPUTER_CODE)
                {
                    RestartComputer();
                }
            }
        }
        private const string NCTUNE = "NcTune";
        /// <summary>
        /// Starts reboot.exe from the working directory, with the process name and the quoted exe
        /// path as arguments; the using block disposes only the Process object, not the started
        /// program.
        /// </summary>
        private void RestartSoft(string processName, string exeFilePath)
        {
            try
            {
                using (Process p = new Process())
                {

                    p.StartInfo.FileName = "reboot.exe";
                    // For example ("NcTune", "C:\App\NcTune.exe") gives the arguments NcTune
                    // "C:\App\NcTune.exe"; the quotes keep paths with spaces as one argument.
                    p.StartInfo.Arguments = string.Format("{0} \"{1}\"", processName, exeFilePath);
                    p.StartInfo.CreateNoWindow = true;
                    p.StartInfo.UseShellExecute = false;
                    p.StartInfo.RedirectStandardOutput = true;
                    p.StartInfo.RedirectStandardError = true;
                    p.Start();
                }
            }
            catch
            {
                // If the helper cannot be launched, the process is ended at once with -1.
                Environment.Exit(-1);
            }
        }

        private void ShutDownComputer()
        {
            try
            {
                // -s -t 0 asks Windows for an immediate shutdown; -r in RestartComputer asks for
                // an immediate restart.
                Process.Start("shutdown.exe", "-s -t 0");
            }
            catch
            {
                Environment.Exit(-1);
            }
        }

        private void RestartComputer()
        {
            try
            {
                Process.Start("shutdown.exe", "-r -t 0");
            }
            catch
            {
                Environment.Exit(-1);
            }
        }


        protected void InitIcon()
        {
            try
            {
                // No icon is set if no main window exists yet; a missing NcStudio.ico is skipped
                // without a log entry.
                if (Application.Current.MainWindow != null)
                {
                    string iconFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NcStudio.ico");
                    if (File.Exists(iconFilePath))
                    {
                        iconUri = new Uri(iconFilePath, UriKind.RelativeOrAbsolute);
                        Application.Current.MainWindow.Icon = BitmapFrame.Create(iconUri);
                    }
                }
            }
            catch (Exception ex)
            {
                // Icon problems are only logged as warnings and never stop startup.
                Log.Warning(ex.GetMessage(), null);
            }
        }
        /// <summary>
        /// In WPF the first Window created becomes Application.MainWindow when none is set, which
        /// is why Startup can use MainWindow directly after this call.
        /// </summary>
        protected static void CheckCurrentWindow()
        {
            if (Application.Current.MainWindow == null)
            {
                //创建一个默认窗体显示出来
                Default win = new Default()
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                };
                win.Show();
            }
        }
        /// <summary>
        /// Makes every subdirectory of the base directory reachable both for native DLL loading
        /// through PATH and for assembly probing through the private bin path.
        /// </summary>
        protected static void SetProcessEnvironment()
        {
            try
            {
                string currentPath = AppDomain.CurrentDomain.BaseDirectory;
                // Later relative paths, such as reboot.exe in RestartSoft, resolve against the
                // base directory.
                Directory.SetCurrentDirectory(currentPath);
                // pathCache holds the PATH value seen first; a child process that inherits this
                // environment reuses it instead of appending the subdirectories again.
                string envPath = Environment.GetEnvironmentVariable("pathCache");
                if (envPath == null)
                {
                    envPath = Environment.GetEnvironmentVariable("path");
                    Environment.SetEnvironmentVariable("pathCache", envPath);
                }
                if (string.IsNullOrEmpty(envPath))
                {
                    envPath = "";
                }
                else
                {
                    envPath += ";";
                }
                string privatePath = string.Empty;
                // currentPath is expected to end with a separator; for base "C:\App\" (length 7),
                // "C:\App\Lua\Libs" becomes the relative entry "Lua\Libs".
                int subIndex = currentPath.Length - 1;//去除工作目录
                string[] subDirectories = Directory.GetDirectories(currentPath, ".", SearchOption.AllDirectories);
                if (subDirectories != null)
                {
                    subDirectories.ToList().ForEach(item =>
                    {
                        // PATH gets each full directory with a trailing backslash, while
                        // privatePath gets the path relative to the base directory.
                        envPath += item + "\\;";
                        privatePath += item.Substring(subIndex + 1) + ";";
                    });
                }
                Environment.SetEnvironmentVariable("path", envPath);
                AppDomain.CurrentDomain.SetData("PRIVATE_BINPATH", privatePath);

                // Setting the PRIVATE_BINPATH data alone does not reach the loader's probing
                // context, so the non-public AppDomainSetup.UpdateContextProperty is called on the
                // domain's fusion context by reflection.
                MethodInfo updateContextProperty = typeof(AppDomainSetup).GetMethod("UpdateContextProperty", BindingFlags.NonPublic | BindingFlags.Static);
                MethodInfo getFusionContext = typeof(AppDomain).GetMethod("GetFusionContext", BindingFlags.NonPublic | BindingFlags.Instance);
                updateContextProperty.Invoke(null, new object[] { getFusionContext.Invoke(AppDomain.CurrentDomain, null), "PRIVATE_BINPATH", privatePath });

            }
            catch (Exception ex)
            {
                GlobalExceptionHandler.HandleException(new ExceptionInfo(ex, "SetProcessEnvironment Exception", true));
            }
        }

        /// <summary>
        /// Applies the launch flags and returns false when startup must not continue, either
        /// because the password prompt was refused or because the previous process is still
        /// running.
        /// </summary>
        protected bool PreArgs(string[] args)
        {
            // args.Contains is an exact, case-sensitive match on the whole argument, so "-N" or
            // "-n1" does not count.
            if (args.Contains("-n"))//system shell mode
            {
                appInfo.IsSystemShell = true;
            }
            if (args.Contains("-prompt"))
            {
                // A refused password dialog shuts the application down here and returns false, so
                // Startup calls Shutdown(-1) a second time.
                if (!UserRightHelper.ShowPasswordDialog())
                {
                    Application.Current.Shutdown(-1);
                    return false;
                }
            }

            if (args.Contains("-p"))//PmTemplate mode
            {
                AppDomain.CurrentDomain.SetData("PmtTemplate", true);
            }
            if (args.Contains("-z"))//debug mode
            {
                AppDomain.CurrentDomain.SetData("ZuaDebugMode", true);
                // The string is stored with its {0} placeholder unfilled; whatever reads
                // ZuaDebugString has to supply the argument.
                AppDomain.CurrentDomain.SetData("ZuaDebugString", "require(\"LuaDebug\") Debugger.Start(\"{0}\")");
            }
            foreach (var arg in args)
            {
                var word = "-e:";
                // Same test as an ordinal StartsWith("-e:"); other arguments are skipped.
                if (arg.Length < word.Length || !arg.Substring(0, word.Length).Equals(word))
                {
                    continue;
                }

                var item = arg.Substring(word.Length).Split('=');
                // "-e:MODE=1" sets MODE to "1"; "-e:A=B=C" or "-e:A" does not split into exactly
                // two parts and is ignored.
                if (item.Length == 2)
                {
                    Environment.SetEnvironmentVariable(item[0], item[1]);
                }
            }
            if (!DealLastProcess(args))
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Waits for an earlier instance named by "id:&lt;pid&gt;" to go away; it returns true when
        /// there is no usable pid or no such process.
        /// </summary>
        protected bool DealLastProcess(string[] args)
        {
            if (args.Length == 0)
            {
                return true;
            }
            int pid = -1;
            for (int i = 0; i < args.Length; i++)
            {
                string text = args[i];
                if (text.StartsWith("id:"))
                {
                    // Every "id:" argument is parsed in turn, so the last one wins, and an
                    // unparsable last value leaves no pid.
                    if (!int.TryParse(text.Substring(3), out pid))
                    {
                        pid = -1;
                    }
                }
            }
            if (pid == -1)
            {
                return true;
            }
            Process lastProcess = null;
            try
            {
                // GetProcessById throws when no process has that id; the empty catch turns that
                // into the null check below.
                lastProcess = Process.GetProcessById(pid);
            }
            catch
            {
            }
            if (lastProcess == null)
            {
                return true;
            }
            // Allows the earlier process up to three seconds to exit before warning the user and
            // refusing to start.
            lastProcess.WaitForExit(3000);
            if (!lastProcess.HasExited)
            {
                CustomMessageBox.ShowOK(
                Localizer.LS("Startup.QuondamApplicationNotExitted", "原应用程序实例未完全退出！"),
                appInfo.ProcessName,
                Localizer.LS("Startup.OK", "确定"),
                MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        protected void PostArgs(string[] args)
        {
            if (args == null || args.Length == 0)
            {
                return;
            }
            CollectData(args);
            RunTest(args);
        }
        protected void CollectData(string[] args)
        {
            try
            {
                // Only the first argument is checked for -d; in that case a garbage collection is
                // run through reflection if the GCollection type is present, and the application
                // then shuts down.
                if (args[0].Equals("-d", StringComparison.CurrentCultureIgnoreCase))
                {
                    //Collect garbage. (GC.Collect)
                    Type type = Runtime.Instance.GetType().Assembly.GetType("Bravevia.Phoenix.Framework.GCollection");
                    if (type != null)
                    {
                        type.GetMethod("Collect").Invoke(null, null);
                    }
                    Application.Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CollectData Exception:" + ex.Message);
            }
        }
        /// <summary>
        /// Reads -t&lt;sep&gt;&lt;driver&gt; and -c&lt;sep&gt;&lt;case&gt;, with the value taken
        /// after the third character; "-t:Smoke" gives the driver "Smoke", and the last match of
        /// each wins.
        /// </summary>
        protected void RunTest(string[] args)
        {
            string testDriver = null;
            string testCase = null;
            for (int i = 0; i < args.Length; i++)
            {
                string original = args[i].Trim();
                // Arguments of three characters or fewer are skipped, so a flag needs at least one
                // value character after the separator.
                if (original.Length > 3)
                {
                    string starter = original.Substring(0, 2);
                    if (starter.Equals("-t", StringComparison.OrdinalIgnoreCase))
                    {
                        testDriver = original.Substring(3);
                    }
                    else if (starter.Equals("-c", StringComparison.OrdinalIgnoreCase))
                    {
                        testCase = original.Substring(3);
                    }
                }
            }
            // Without a test driver no test runs, even if a test case was given.
            if (testDriver == null)
            {
                return;
            }
            try
            {
                TestManager.Run(testDriver, testCase);
            }
            catch (Exception ex)
            {
                Console.WriteLine("AutoTest Exception:" + ex.Message);
                // A failing test run ends the application with exit code 1.
                Application.Current.Shutdown(1);
            }
        }

        #region Power Management

        protected static void PreventSleep(bool includeDisplay = false)
        {
            if (includeDisplay)
            {
                // Including the Continus flag keeps the request in force until it is changed
                // again.
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionFlag.System |
                    NativeMethods.ExecutionFlag.Display | NativeMethods.ExecutionFlag.Continus);
            }
            else
            {
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionFlag.System | NativeMethods.ExecutionFlag.Continus);
            }
        }

        protected static void ResotreSleep()
        {
            // Passing only Continus drops the earlier System and Display requests.
            NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionFlag.Continus);
        }

        protected static void ResetSleepTimer(bool includeDisplay = false)
        {
            if (includeDisplay)
            {
                // Without Continus this only resets the idle timers once and does not keep the
                // machine awake afterwards.
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionFlag.System | NativeMethods.ExecutionFlag.Display);
            }
            else
            {
                NativeMethods.SetThreadExecutionState(NativeMethods.ExecutionFlag.System);
            }
        }

        #endregion
    }
}
