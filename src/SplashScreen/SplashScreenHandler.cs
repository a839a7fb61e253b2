using System.Threading;
using System.Windows.Threading;

namespace Startup.SplashScreen
{
    /// <summary>
    /// Shows the splash screen on a thread of its own, so it paints while start-up keeps the main
    /// thread busy. Calls before Start or after Stop do nothing.
    /// </summary>
    public static class SplashScreenHandler
    {
        static SplashScreenContext context;
        static SplashScreenWindow window;

        /// <summary>
        /// Returns once the window is shown.
        /// </summary>
        public static void Start()
        {
            if (window != null)
            {
                return;
            }
            SplashScreenContext newContext = new SplashScreenContext();
            AutoResetEvent shown = new AutoResetEvent(false);
            Thread thread = new Thread(() =>
            {
                window = new SplashScreenWindow { DataContext = newContext };
                window.Show();
                shown.Set();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            shown.WaitOne();
            context = newContext;
        }

        public static void ChangeSplashText(string text)
        {
            if (context != null)
            {
                context.SplashText = text;
            }
        }

        public static void ChangeProgress(int progress)
        {
            if (context != null)
            {
                context.Progress = progress;
            }
        }

        /// <summary>
        /// Closes the window and ends its thread.
        /// </summary>
        public static void Stop()
        {
            if (window == null)
            {
                return;
            }
            context = null;
            window.Dispatcher.Invoke(window.Close);
            window.Dispatcher.InvokeShutdown();
            window = null;
        }
    }
}
