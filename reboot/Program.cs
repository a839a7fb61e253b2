using System.Diagnostics;
using System.Threading;

namespace Reboot
{
    /// <summary>
    /// reboot.exe processName "exeFilePath": waits until no process of that name is running, then
    /// starts the program.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            while (Process.GetProcessesByName(args[0]).Length > 0)
            {
                Thread.Sleep(100);
            }
            Process.Start(new ProcessStartInfo(args[1]) { UseShellExecute = false });
        }
    }
}
