// Stand-in for the framework's runtime, which can't be had here: the runtime object, the global
// objects handed to Lua, exception handling and the task manager, with the members Startup calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Bravevia.Phoenix.LogService;

namespace Bravevia.Phoenix.Framework
{
    /// <summary>
    /// The host application that the runtime hands work to.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Runs the callback with its argument on the application's main thread.
        /// </summary>
        void SendMajor(SendOrPostCallback callback, object state);
    }

    public class Setting
    {
        /// <summary>
        /// The folder UI beside the program.
        /// </summary>
        public string UIDir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UI"); }
        }
    }

    /// <summary>
    /// Plain stand-in for the framework's runtime: it holds the application, the main Lua state and
    /// the settings; its life-cycle steps have no services of their own to start or stop.
    /// </summary>
    public class Runtime : IDisposable
    {
        static readonly Lazy<Runtime> instance = new Lazy<Runtime>(() => new Runtime());

        Runtime()
        {
            this.Setting = new Setting();
            this.MainLua = new LuaNet.NLua();
            LuaRuntime.SetLuaLibrary(this.MainLua);
        }

        public static Runtime Instance
        {
            get { return instance.Value; }
        }

        public IApplication Application { get; set; }

        public LuaNet.NLua MainLua { get; private set; }

        public Setting Setting { get; private set; }

        public void Create()
        {
        }

        public void Initialize()
        {
        }

        public void Launch()
        {
        }

        public void Terminate()
        {
        }

        public void Dispose()
        {
            this.MainLua.Dispose();
        }
    }

    /// <summary>
    /// The global objects that every Lua state of the runtime sees.
    /// </summary>
    public static class G
    {
        internal static readonly Dictionary<string, object> Objects = new Dictionary<string, object>();

        public static void AddObject(string name, object obj)
        {
            Objects[name] = obj;
        }
    }

    public static class LuaRuntime
    {
        /// <summary>
        /// Gives the Lua state each object added to G as a global of that name.
        /// </summary>
        public static void SetLuaLibrary(LuaNet.NLua lua)
        {
            foreach (var item in G.Objects)
            {
                lua[item.Key] = item.Value;
            }
        }
    }

    public static class GCollection
    {
        public static void Collect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    public class ExceptionInfo : EventArgs
    {
        public ExceptionInfo(Exception exception, string tag, bool isCritical)
        {
            this.Exception = exception;
            this.Tag = tag;
            this.IsCritical = isCritical;
        }

        public Exception Exception { get; private set; }

        public string Tag { get; private set; }

        public bool IsCritical { get; private set; }
    }

    public interface IExceptionHandler
    {
        string Tag { get; }

        event EventHandler<ExceptionInfo> Handling;
    }

    /// <summary>
    /// Writes every exception it is handed to the log as an error.
    /// </summary>
    public static class GlobalExceptionHandler
    {
        public static void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                HandleException(new ExceptionInfo(e.ExceptionObject as Exception, "Unhandled Exception", e.IsTerminating));
        }

        public static void HandleException(ExceptionInfo info)
        {
            Log.Error(info.Exception.GetTraceMessage(), info.Tag);
        }

        public static void Attach(IExceptionHandler handler)
        {
            handler.Handling += Handling;
        }

        public static void Detach(IExceptionHandler handler)
        {
            handler.Handling -= Handling;
        }

        static void Handling(object sender, ExceptionInfo info)
        {
            HandleException(info);
        }
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception and of each inner one.
        /// </summary>
        public static string GetMessage(this Exception ex)
        {
            string message = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                message += " " + inner.Message;
            }
            return message;
        }

        /// <summary>
        /// The messages with their stack traces.
        /// </summary>
        public static string GetTraceMessage(this Exception ex)
        {
            return ex.ToString();
        }
    }

    public class SystemTaskInfo
    {
        public string Name { get; set; }

        public bool IsWorking { get; set; }
    }

    /// <summary>
    /// Plain stand-in for the framework's task manager: the framework's tasks are not here, so it
    /// holds none and is never working.
    /// </summary>
    public class SystemTaskManager : IEnumerable<SystemTaskInfo>
    {
        static readonly SystemTaskManager instance = new SystemTaskManager();
        readonly List<SystemTaskInfo> tasks = new List<SystemTaskInfo>();

        public static SystemTaskManager Instance
        {
            get { return instance; }
        }

        public bool IsWorking
        {
            get { return this.tasks.Any(t => t.IsWorking); }
        }

        public IEnumerator<SystemTaskInfo> GetEnumerator()
        {
            return this.tasks.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
