/*
 * Extracts the reboot.exe embedded in Startup's assembly into a temp folder and runs it with a
 * process name that matches nothing. Its wait loop therefore ends at once, and it must start the
 * given script.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Startup.Tests
{
    public class RebootTests
    {
        /// <summary>
        /// reboot.exe as Startup embeds it, started the way Bootstrapper.RestartSoft starts it.
        /// </summary>
        [Fact]
        public void StartsTheProgramOnceNoProcessHasTheName()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string reboot = Path.Combine(folder, "reboot.exe");
            using (Stream resource = typeof(ApplicationInfo).Assembly.GetManifestResourceStream("Startup.Libs.reboot.exe"))
            using (Stream file = File.Create(reboot))
            {
                resource.CopyTo(file);
            }
            string program = Path.Combine(folder, "program");
            string started = TouchScript.Create(program);

            Process process = Process.Start(new ProcessStartInfo(reboot, string.Format("{0} \"{1}\"", "NoProcessHasThisName", program)) { UseShellExecute = false });

            // Thirty seconds bounds the run; a false result means reboot is still polling.
            Assert.True(process.WaitForExit(30000));
            Assert.True(TouchScript.HasRun(started));
        }
    }
}
