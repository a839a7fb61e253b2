/*
 * Runs a Lua test script on a background worker and turns its first return value into an exit
 * code. An optional second script can define OnTimer, which is then called every 100 ms. The
 * static constructor wires the worker and creates two Lua states, each with the runtime library.
 * Run resolves relative paths against the application base directory, starts the timer when
 * OnTimer is a function, and then starts the worker. When the worker completes, or when the script
 * or a timer tick throws, Shutdown disposes the timer and sends the exit code through the
 * runtime's application, which closes the WPF application with that code.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using LuaNet;
using Bravevia.Phoenix.Framework;
using Bravevia.Phoenix.LogService;

namespace Startup
{
    public static class TestManager
    {
        /// <summary>
        /// The main script and the timer script run in separate Lua states. Apart from setup in the
        /// constructor and Run, TimerLua is used only inside the timer callback, under lockObject.
        /// </summary>
        private static NLua Lua = null;
        private static NLua TimerLua = null;
        private static BackgroundWorker work = null;
        private static string LuaPath = null;
        private static string CirclePath = null;
        /// <summary>
        /// 0 means pass and 1 means fail. It is written from the worker thread and from timer
        /// threads.
        /// </summary>
        private static int ApplicationResult = 0;
        static TestManager()
        {
            work = new BackgroundWorker();
            work.WorkerSupportsCancellation = true;
            work.DoWork += work_DoWork;
            work.RunWorkerCompleted += work_RunWorkerCompleted;

            TimerLua = new NLua();
            Lua = new NLua();
            LuaRuntime.SetLuaLibrary(Lua);
            LuaRuntime.SetLuaLibrary(TimerLua);
        }


        private static void work_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Shutdown();
        }

        /// <summary>
        /// The result is 0 only when the script's first return value prints as text that parses as
        /// true, such as a Lua true. Nil, false, a number like 1, or any exception give 1; an empty
        /// result array throws and also lands in the catch.
        /// </summary>
        private static void work_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                object[] ret = Lua.DoFile(LuaPath);
                if (ret == null)
                {
                    ApplicationResult = 1;
                    return;
                }
                if (ret[0] == null)
                {
                    ApplicationResult = 1;
                    return;
                }
                bool rs;
                if (!bool.TryParse(ret[0].ToString(), out rs))
                {
                    ApplicationResult = 1;
                    return;
                }
                if (!rs)
                {
                    ApplicationResult = 1;
                    return;
                }
                else
                {
                    ApplicationResult = 0;
                }
            }
            catch (Exception ex)
            {
                ApplicationResult = 1;
                Console.WriteLine("Test Work Exception :{0}", ex.GetTraceMessage());
                Shutdown();
            }
        }
        private static System.Threading.Timer Timer = null;
        private static object TickFunction { get; set; }

        private static object lockObject = new object();
        /// <summary>
        /// An empty luaPath throws. A circle path whose file does not exist also throws before
        /// anything starts.
        /// </summary>
        public static void Run(string luaPath, string circlePath)
        {
            if (string.IsNullOrEmpty(luaPath))
            {
                throw new Exception("unfind luaPath : null");
            }
            LuaPath = Path.IsPathRooted(luaPath) ? luaPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, luaPath);

            if (!string.IsNullOrEmpty(circlePath))
            {
                CirclePath = Path.IsPathRooted(circlePath) ? circlePath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, circlePath);
            }

            if (CirclePath != null)
            {
                if (!File.Exists(CirclePath))
                {
                    throw new Exception("unfind circlePath:" + CirclePath);

                }

                Console.WriteLine("开始启动定时器。。。");
                TimerLua.DoFile(CirclePath);
                TickFunction = TimerLua["OnTimer"];

                // If OnTimer is missing or not a function, the circle script still runs once but
                // no timer is created.
                if (TickFunction != null && NLua.IsLuaFunction(TickFunction))
                {
                    Thread.Sleep(100);
                    // First tick after 10 ms, then every 100 ms, passing 100 to OnTimer. Timer
                    // callbacks run on pool threads and can overlap, so the lock keeps them from
                    // entering the Lua state at the same time.
                    Timer = new Timer((o) =>
                    {
                        try
                        {
                            lock (lockObject)
                            {
                                if (TickFunction != null)
                                {
                                    TimerLua.CallFunction(TickFunction, 100);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            ApplicationResult = 1;
                            Console.WriteLine("Test Timer Exception :{0}  \r\n {1}", ex.Message, ex.StackTrace);
                            Shutdown();
                        }
                    }, null, 10, 100);

                }

            }
            Console.WriteLine("开始启动后台执行。。。");
            work.RunWorkerAsync();
        }


        /// <summary>
        /// Called from worker completion, from the worker's catch block and from a failing timer
        /// tick, so it can run more than once.
        /// </summary>
        public static void Shutdown()
        {
            if (ApplicationResult == 0)
            {
                Console.WriteLine("程序退出，退出码0：。。。。。。");
            }
            else
            {
                Console.WriteLine("程序退出，退出码x：。。。。。。");
            }

            // Taken in one step, so a second caller on another thread finds null.
            var timer = Interlocked.Exchange(ref Timer, null);
            if (timer != null)
            {
                timer.Dispose();
            }

            Runtime.Instance.Application.SendMajor(Shutdown, ApplicationResult);
        }

        /// <summary>
        /// Shuts down only when a WPF application exists, using the passed exit code; any exception
        /// is only written to the console.
        /// </summary>
        static void Shutdown(object ret)
        {
            try
            {
                int rs = (int)ret;
                if (System.Windows.Application.Current != null)
                {
                    System.Windows.Application.Current.Shutdown(rs);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
