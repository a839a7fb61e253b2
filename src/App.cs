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
            // A message box closed during start-up must not end the program before Startup sets
            // its exit code; afterwards closing the main window ends it.
            app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            app.Startup += (sender, e) =>
            {
                bootstrapper.Startup(e);
                app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            };
            app.Exit += (sender, e) => bootstrapper.Exit(e);
            app.Run();
        }

        class AppBootstrapper : Bootstrapper
        {
        }
    }
}
