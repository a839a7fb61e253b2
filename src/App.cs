using System;
using System.Windows;

namespace Startup
{
    /// <summary>
    /// The program: one Bootstrapper starts with the application and halts with its exit code.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            Bootstrapper bootstrapper = new AppBootstrapper();
            // Only explicit shutdowns end the program, so a message box closed during start-up leaves
            // Startup's exit code; closing the main window that Startup leaves ends it with 0.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Startup += (sender, e) =>
            {
                bootstrapper.Startup(e);
                app.MainWindow.Closed += (s, args) => app.Shutdown();
            };
            app.Exit += (sender, e) => bootstrapper.Exit(e);
            app.Run();
        }

        class AppBootstrapper : Bootstrapper
        {
        }
    }
}
