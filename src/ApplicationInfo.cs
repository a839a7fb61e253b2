/*
 * Gathers application and machine facts and exposes shell actions for the startup shell. The
 * constructor reads App.cfg, then queries the host name, the workgroup and the first qualifying
 * Ethernet adapter, so the properties it fills are set once construction returns. The write-only
 * boolean properties act as commands. Assigning true marshals the matching Do… method onto the WPF
 * dispatcher, and assigning false does nothing. Those actions consult SystemTaskManager through
 * CheckIsBusy and may ask for confirmation in a message box. They then end the application with a
 * Bootstrapper exit code, and a restart first refreshes reboot.exe from an embedded resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Dynamic;
using System.Xml.Linq;
using System.IO;
using Bravevia.Phoenix.LogService;
using System.Reflection;
using System.Security.Cryptography;
using Bravevia.Phoenix.Localization;
using Bravevia.Phoenix.Framework;
using Microsoft.Win32;

namespace Startup
{
    public class ApplicationInfo
    {
        /// <summary>
        /// Cached on the first read of ProcessName; null means it has not been looked up yet.
        /// </summary>
        string processName;
        string exeFilePath;
        string name;
        string version;
        bool isSystemShell;
        /// <summary>
        /// Set after the cloud adapter executable is found once, so later launches skip the
        /// registry lookup.
        /// </summary>
        string ncCloudAdapterPath = string.Empty;
        public ApplicationInfo()
        {
            // Config is loaded before PC information. An exception from LoadAppConfig propagates
            // out of the constructor, while LoadPCInformation catches its own errors.
            this.LoadAppConfig();
            this.LoadPCInformation();
        }

        /// <summary>
        /// 程序进程名，也是更新包名。（不建议写死程序启动文件，因为启动文件可能会更新）
        /// </summary>
        public string ProcessName
        {
            get
            {
                // Resolved on first access and reused for every later read.
                if (processName == null)
                    this.processName = Process.GetCurrentProcess().ProcessName;
                return processName;
            }
        }

        /// <summary>
        /// 启动文件的完整路径
        /// </summary>
        public string ExeFilePath
        {
            get
            {
                // MainModule.FileName gives the full path of the executable that started this
                // process.
                if (exeFilePath == null)
                    this.exeFilePath = Process.GetCurrentProcess().MainModule.FileName;//文件路径和文件名
                return exeFilePath;
            }
        }

        /// <summary>
        /// 应用名称
        /// </summary>
        public string Name
        {
            get
            {
                // An empty Name in App.cfg falls back to the process name.
                if (string.IsNullOrEmpty(name))
                    name = ProcessName;

                return name;
            }
            private set
            {
                name = value;
            }
        }

        /// <summary>
        /// 当前系统版本号
        /// </summary>
        public string Version
        {
            get
            {
                // An empty Version in App.cfg reads back as "1.0".
                if (string.IsNullOrEmpty(version))
                    version = "1.0";
                return version;
            }
            private set
            {
                version = value;
            }
        }

        /// <summary>
        /// 当前系统版本级别
        /// </summary>
        public string VersionLevel
        {
            get;
            private set;
        }

        /// <summary>
        /// 安装包文件名称
        /// </summary>
        public string SetupName
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds one entry per child element of TransformItems in App.cfg; LoadAppConfig shows the
        /// shape of each entry.
        /// </summary>
        public List<ExpandoObject> TransformItems
        {
            get;
            private set;
        }


        private void LoadAppConfig()
        {
            //加载应用程序配置文件
            var element = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.cfg"));
            // Each Element(...) call assumes the element exists; a missing one makes .Value throw,
            // and construction fails.
            this.Name = element.Element("Name").Value;
            this.SetupName = element.Element("SetupName").Value;
            this.VersionLevel = element.Element("VersionLevel").Value;
            this.Version = element.Element("Version").Value;
            var items = element.Element("TransformItems").Elements();
            this.TransformItems = new List<ExpandoObject>();
            foreach (var item in items)
            {
                var transformItem = new ExpandoObject();
                IDictionary<string, object> dict = transformItem;
                // Example: <Copy From="a" To="b"/> becomes an object with Type = "Copy", From =
                // "a" and To = "b", and all values are strings.
                dict["Type"] = item.Name.LocalName;

                foreach (var attr in item.Attributes())
                {
                    if (attr != null)
                    {
                        // Attributes are written after Type, so an attribute named Type replaces
                        // the element name.
                        dict[attr.Name.LocalName] = attr.Value;
                    }
                }

                this.TransformItems.Add(transformItem);
            }

        }

        /// <summary>
        /// 重启 
        /// </summary>
        public bool Restart
        {
            set
            {
                if (!value) return;
                // Dispatcher.Invoke is synchronous, so the setter returns only after DoRestart has
                // finished or declined.
                Application.Current.Dispatcher.Invoke(delegate { this.DoRestart(); });
            }
        }

        /// <summary>
        /// 运行维宏云适配器
        /// </summary>
        public bool RunNcCloudAdapter
        {
            set
            {
                if (!value) return;
                // Unlike the other commands, this one runs on the calling thread rather than
                // through the dispatcher.
                DoRunNcCloudAdapter();
            }
        }

        /// <summary>
        /// 运行维宏云适配器
        /// </summary>
        void DoRunNcCloudAdapter()
        {
            try
            {
                // Only a successful lookup is cached; after a failed one the registry is queried
                // again on the next call.
                if (string.IsNullOrWhiteSpace(this.ncCloudAdapterPath))
                {
                    //可通过以下值获取路径
                    var nameKey = "InstallLocation";
                    var pathKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{A12F97E0-5776-45D8-86BC-182B73B5DC37}_is1\\";
                    // The install location is read from an uninstall entry under
                    // HKEY_LOCAL_MACHINE. A missing key, a missing value or a missing executable
                    // each logs the same not-installed warning.
                    var key = Registry.LocalMachine.OpenSubKey(pathKey);
                    if (key == null)
                    {
                        Log.Warning(Localizer.LS("Startup.ncCloudAdapterNotInstall", "维宏云未安装！"));
                        return;
                    }
                    var obj = key.GetValue(nameKey);
                    key.Dispose();
                    if (obj == null)
                    {
                        Log.Warning(Localizer.LS("Startup.ncCloudAdapterNotInstall", "维宏云未安装！"));
                        return;
                    }
                    var path = Path.Combine(obj.ToString(), "NcCloudAdapterUI.exe");
                    if (!File.Exists(path))
                    {
                        Log.Warning(Localizer.LS("Startup.ncCloudAdapterNotInstall", "维宏云未安装！"));
                        return;
                    }
                    this.ncCloudAdapterPath = path;
                }
                // Any exception from the registry, the path checks or Process.Start is logged as a
                // warning instead of propagating.
                Process.Start(this.ncCloudAdapterPath);
            }
            catch (Exception ex)
            {
                Log.Warning(ex.Message);
            }
        }

        /// <summary>
        /// 直接重启(不弹出询问框)
        /// </summary>
        public bool DirectRestart
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoDirectRestart(); });
            }
        }

        /// <summary>
        /// 退出
        /// </summary>
        public bool Close
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoClose(); });
            }
        }

        /// <summary>
        /// 直接退出
        /// </summary>
        public bool DirectClose
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoDirectClose(); });
            }
        }

        /// <summary>
        /// 重启系统
        /// </summary>
        public bool Reboot
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoReboot(); });
            }
        }

        /// <summary>
        /// 直接重启系统
        /// </summary>
        public bool DirectReboot
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoDirectReboot(); });
            }
        }

        /// <summary>
        /// 关闭系统
        /// </summary>
        public bool Shutdown
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoShutdown(); });
            }
        }

        /// <summary>
        /// 直接推出系统
        /// </summary>
        public bool DirectShutdown
        {
            set
            {
                if (!value) return;
                // This command checks busy state before dispatching, and DoDirectShutdown checks
                // it again.
                if (this.CheckIsBusy()) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoDirectShutdown(); });
            }
        }

        #region Action

        /// <summary>
        /// The busy check comes before the prompt, so the user is never asked to confirm an action
        /// that would be refused.
        /// </summary>
        void DoRestart()
        {
            if (CheckIsBusy()) return;
            if (MessageBoxResult.OK == CustomMessageBox.ShowOKCancel(Localizer.LS("Startup.SureToRestart", "确定要重启软件？"), this.ProcessName, Localizer.LS("Startup.OK", "确定"), Localizer.LS("Startup.Cancel", "取消"), MessageBoxImage.Question))
            {
                DoDirectRestart();
            }
        }

        void DoDirectRestart()
        {
            if (CheckIsBusy()) return;
            // reboot.exe is written beside the executable before the application is asked to shut
            // down.
            DownloadReboot();
            // IsSystemShell decides which restart exit code Application.Shutdown receives.
            if (this.IsSystemShell)
            {
                Application.Current.Shutdown(Bootstrapper.RESTART_NCTUNE_CODE);
            }
            else
            {
                Application.Current.Shutdown(Bootstrapper.RESTART_SOFT_CODE);
            }
        }

        /// <summary>
        /// Writes the embedded reboot.exe into the base directory unless an identical copy is
        /// already there.
        /// </summary>
        static void DownloadReboot()
        {
            try
            {
                var assembly = Assembly.GetAssembly(typeof(ApplicationInfo));

                Action<string, string> downloadFile = (resName, filePath) =>
                   {
                       try
                       {
                           // If the existing file's MD5 matches the resource's, nothing is
                           // written. Any exception during this comparison is swallowed and falls
                           // through to overwriting.
                           if (File.Exists(filePath))
                           {
                               string fileMD5 = null;
                               using (var fileStream = File.Open(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                               {
                                   fileMD5 = GetMd5Hash(fileStream);
                               }
                               using (var resStream = assembly.GetManifestResourceStream(resName))
                               {
                                   string resMd5 = GetMd5Hash(resStream);
                                   if (resMd5 != null && fileMD5 != null && VerifyMd5Hash(fileMD5, resMd5))
                                   {
                                       return;
                                   }
                               }
                           }
                       }
                       catch { }
                       // Reached when the file is missing, differs from the resource, or could not
                       // be compared. FileMode.Create truncates an existing file, and write errors
                       // are logged, not thrown.
                       using (var input = assembly.GetManifestResourceStream(resName))
                       {
                           try
                           {
                               using (var output = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                               {
                                   input.CopyTo(output);
                               }
                           }
                           catch (UnauthorizedAccessException)
                           {
                               Log.Write("Inner", "拷贝reboot.exe出现异常：磁盘文件只读。");
                           }
                           catch (Exception ex)
                           {
                               Log.Write("Inner", "拷贝reboot.exe出现异常：" + ex.Message);
                           }
                       }
                   };
                downloadFile("Startup.Libs.reboot.exe", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reboot.exe"));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
        }
        /// <summary>
        /// Returns hyphenated uppercase hex from BitConverter; for example, bytes 0xAB and 0x01
        /// give "AB-01", and an MD5 digest yields 16 such pairs.
        /// </summary>
        static string GetMd5Hash(Stream inputStream)
        {
            MD5 md5Hash = MD5.Create();
            // Compute the hash of the stream.
            byte[] data = md5Hash.ComputeHash(inputStream);
            md5Hash.Dispose();
            //将byte[]转换成string
            return BitConverter.ToString(data);
        }

        /// <summary>
        /// An ordinal, case-insensitive equality test, so "ab-01" and "AB-01" count as the same
        /// hash.
        /// </summary>
        static bool VerifyMd5Hash(string source, string target)
        {
            // Create a StringComparer an compare the hashes.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;
            if (0 == comparer.Compare(source, target))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        void DoClose()
        {
            if (CheckIsBusy()) return;
            if (MessageBoxResult.OK == CustomMessageBox.ShowOKCancel(Localizer.LS("Startup.SureToClose", "确定要关闭软件？"), this.ProcessName, Localizer.LS("Startup.OK", "确定"), Localizer.LS("Startup.Cancel", "取消"), MessageBoxImage.Question))
            {
                // Both close paths close the log first, then call Application.Shutdown without an
                // explicit exit code.
                Log.Close();
                Application.Current.Shutdown();
            }
        }

        void DoDirectClose()
        {
            if (CheckIsBusy()) return;
            Log.Close();
            Application.Current.Shutdown();
        }

        void DoReboot()
        {
            if (CheckIsBusy()) return;
            if (MessageBoxResult.OK == CustomMessageBox.ShowOKCancel(Localizer.LS("Startup.SureToReboot", "确定要重启系统？"), ProcessName, Localizer.LS("Startup.OK", "确定"), Localizer.LS("Startup.Cancel", "取消"), MessageBoxImage.Question))
            {
                DoDirectReboot();
            }
        }

        void DoDirectReboot()
        {
            if (CheckIsBusy()) return;
            Application.Current.Shutdown(Bootstrapper.RESTART_COMPUTER_CODE);
        }

        void DoShutdown()
        {
            if (CheckIsBusy()) return;
            if (MessageBoxResult.OK == CustomMessageBox.ShowOKCancel(Localizer.LS("Startup.SureToShutdown", "确定要关闭系统？"), this.ProcessName, Localizer.LS("Startup.OK", "确定"), Localizer.LS("Startup.Cancel", "取消"), MessageBoxImage.Question))
            {
                DoDirectShutdown();
            }
        }

        void DoDirectShutdown()
        {
            if (CheckIsBusy()) return;
            Application.Current.Shutdown(Bootstrapper.SHUTDOWN_COMPUTER_CODE);
        }

        /// <summary>
        /// Returns true whenever SystemTaskManager reports IsWorking and logs the name of the first
        /// task that itself reports working. If no single task does, it still returns true but logs
        /// nothing.
        /// </summary>
        bool CheckIsBusy()
        {

            SystemTaskManager taskManager = SystemTaskManager.Instance;

            if (taskManager.IsWorking)
            {
                foreach (SystemTaskInfo taskInfo in taskManager)
                {
                    if (taskInfo.IsWorking)
                    {
                        Log.Warning(string.Format(Localizer.LS("Startup.IsBusy", "[{0}]非空闲状态，不能执行此操作。"), taskInfo.Name));
                        // Only one busy task is named per refused action.
                        break;
                    }
                }
                return true;

            }

            return false;
        }

        /// <summary>
        /// Assigning true shows the Windows desktop on the UI thread, as DoShowDeskTop describes.
        /// </summary>
        public bool ShowDeskTop
        {
            set
            {
                if (!value) return;
                Application.Current.Dispatcher.Invoke(delegate { this.DoShowDeskTop(); });
            }
        }

        /// <summary>
        /// 当前年份
        /// </summary>
        [Obsolete("过期，没必要封装属性")]
        public string CurYear
        {
            get
            {
                return DateTime.Now.Year.ToString();
            }
        }

        /// <summary>
        /// 是否有模态窗口
        /// </summary>
        public bool HasModal
        {
            // Runs on the UI dispatcher and checks every window other than MainWindow. For each
            // one it asks that window's dispatcher whether its thread is modal, and stops at the
            // first true.
            get
            {
                var hasModal = false;
                Application.Current.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        foreach (var window in Application.Current.Windows)
                        {
                            var wd = window as Window;
                            if (window != Application.Current.MainWindow)
                            {
                                wd.Dispatcher.Invoke(new Action(() =>
                                {
                                    // IsThreadModal reports on the thread the delegate runs on,
                                    // which is why the check goes through each window's own
                                    // dispatcher.
                                    hasModal = System.Windows.Interop.ComponentDispatcher.IsThreadModal;
                                }));

                                if (hasModal)//查找到模态窗口，结束查找
                                    break;
                            }
                        }
                    }));

                return hasModal;
            }
        }

        /// <summary>
        /// Starts explorer from the Windows directory if no explorer process exists, falling back
        /// to a fixed path when windir is unset. It then minimizes the main window and toggles the
        /// desktop through the Shell.Application COM object.
        /// </summary>
        void DoShowDeskTop()
        {
            if (Process.GetProcessesByName("explorer").Length == 0)
            {
                var info = new ProcessStartInfo();
                var windir = Environment.GetEnvironmentVariable("windir");
                if (string.IsNullOrEmpty(windir)) windir = "c:\\windows\\";
                info.WorkingDirectory = windir;
                info.FileName = "explorer.exe";
                Process.Start(info);
                // The short sleeps give explorer and the minimize a moment to take effect before
                // the next step runs.
                System.Threading.Thread.Sleep(100);
            }
            Application.Current.MainWindow.WindowState = WindowState.Minimized;
            System.Threading.Thread.Sleep(100);

            var shellAppType = Type.GetTypeFromProgID("Shell.Application");
            var shellApp = Activator.CreateInstance(shellAppType);

            // ToggleDesktop is called by late binding through InvokeMember, because the COM type
            // is created from its ProgID with no compile-time interface.
            shellAppType.InvokeMember("ToggleDesktop", System.Reflection.BindingFlags.InvokeMethod, null, shellApp, null);
        }

        #endregion

        /// <summary>
        /// 是否是外壳。仅用于外壳（界面） 调用升级程序升级后，界面重启后进行清理垃圾文件时使用
        /// </summary>
        public bool IsSystemShell
        {
            // Within this class, it is read only by DoDirectRestart to choose the restart exit
            // code.
            get
            {
                return isSystemShell;
            }
            set { isSystemShell = value; }
        }

        /// <summary>
        /// 本地计算机名称
        /// </summary>
        public string PCName
        {
            get;
            private set;
        }

        /// <summary>
        /// 本地计算机工作组
        /// </summary>
        public string Workgroup
        {
            get;
            private set;
        }

        public string IPAddress
        {
            get;
            private set;
        }

        public string IPv4Mask
        {
            get;
            private set;
        }

        public string DefaultGateWay
        {
            get;
            private set;
        }


        /// <summary>
        /// Any exception is printed to the console and leaves the properties not yet assigned at
        /// null.
        /// </summary>
        private void LoadPCInformation()
        {
            try
            {
                this.PCName = System.Net.Dns.GetHostName();
                const int NERR_Success = 0;
                IntPtr pDomain = IntPtr.Zero;
                NetJoinStatus status = NetJoinStatus.NetSetupWorkgroupName;
                // The workgroup is taken only when the call succeeds and the machine is in a
                // workgroup; a domain join or a failed call gives a fixed fallback name.
                if (NativeMethods.NetGetJoinInformation(null, out pDomain, out status) == NERR_Success && status == NetJoinStatus.NetSetupWorkgroupName)
                {
                    this.Workgroup = Marshal.PtrToStringAuto(pDomain);
                }
                else
                {
                    this.Workgroup = "BRAVEVIA";
                }
                // The buffer is freed on both branches, including when it was never read.
                NativeMethods.NetApiBufferFree(pDomain);

                // The first Ethernet adapter that has both an IPv4 unicast address and an IPv4
                // gateway is used, taking the first IPv4 entry of each. If none qualifies, the
                // three address properties stay null.
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (adapter.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Ethernet)
                    {
                        var ipInfo = adapter.GetIPProperties();
                        var unicast = ipInfo.UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                        var gateway = ipInfo.GatewayAddresses.FirstOrDefault(a => a.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                        if (unicast != null && gateway != null)
                        {
                            this.IPAddress = unicast.Address.ToString();
                            // The mask comes from the same unicast entry as IPAddress, so the two
                            // always describe one address.
                            this.IPv4Mask = unicast.IPv4Mask.ToString();
                            this.DefaultGateWay = gateway.Address.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
    }
}
