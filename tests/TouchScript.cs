using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Startup.Tests
{
    /// <summary>
    /// An executable shell script that leaves a file behind when it runs.
    /// </summary>
    static class TouchScript
    {
        /// <summary>
        /// Writes the script at path with its exec bit set and returns the file it makes when run.
        /// </summary>
        public static string Create(string path)
        {
            string started = path + ".started";
            File.WriteAllText(path, "#!/bin/sh\ntouch '" + started + "'\n");
            Process.Start("chmod", "+x " + path).WaitForExit();
            return started;
        }

        /// <summary>
        /// Whether the script has run, waiting up to ten seconds for it.
        /// </summary>
        public static bool HasRun(string started)
        {
            for (int i = 0; i < 100 && !File.Exists(started); i++)
            {
                Thread.Sleep(100);
            }
            return File.Exists(started);
        }
    }
}
