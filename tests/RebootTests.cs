using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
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
            string started = Path.Combine(folder, "started");
            string program = Path.Combine(folder, "program");
            File.WriteAllText(program, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x " + program).WaitForExit();

            Process process = Process.Start(new ProcessStartInfo(reboot, string.Format("{0} \"{1}\"", "NoProcessHasThisName", program)) { UseShellExecute = false });

            Assert.True(process.WaitForExit(30000));
            for (int i = 0; i < 100 && !File.Exists(started); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(started));
        }
    }
}
