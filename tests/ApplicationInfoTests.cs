/*
 * Tests ApplicationInfo against App.cfg files written into the test's base directory. The
 * constructor reads the shipped file and Dispose writes it back, and xUnit makes a new instance
 * for each test, so each test starts from the shipped content and leaves it behind. The tests
 * cover reading named elements and transform items, the shipped file's values, a file lacking
 * Version, and how RunNcCloudAdapter depends on an uninstall key under HKLM.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Bravevia.Phoenix.LogService;
using Microsoft.Win32;
using Xunit;

namespace Startup.Tests
{
    /// <summary>
    /// ApplicationInfo reads App.cfg from the program's folder; each test writes its own and the
    /// shipped one is put back afterwards.
    /// </summary>
    public class ApplicationInfoTests : IDisposable
    {
        readonly string configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App.cfg");
        readonly string shipped;

        public ApplicationInfoTests()
        {
            // Read in the constructor so that a test which overwrites the file, even one that then
            // fails, still gets it restored in Dispose.
            this.shipped = File.ReadAllText(this.configPath);
        }

        public void Dispose()
        {
            File.WriteAllText(this.configPath, this.shipped);
        }

        [Fact]
        public void ReadsTheConfiguration()
        {
            File.WriteAllText(this.configPath, "<App><Name>Demo</Name><SetupName>DemoSetup.exe</SetupName><VersionLevel>2</VersionLevel><Version>3.1</Version>"
                + "<TransformItems><Copy From=\"a\" To=\"b\"/><Move Type=\"Rename\" From=\"c\"/></TransformItems></App>");

            ApplicationInfo info = new ApplicationInfo();

            Assert.Equal("Demo", info.Name);
            Assert.Equal("DemoSetup.exe", info.SetupName);
            // VersionLevel is kept as the element's text, so 2 compares as the string "2".
            Assert.Equal("2", info.VersionLevel);
            Assert.Equal("3.1", info.Version);
            Assert.Equal(2, info.TransformItems.Count);
            IDictionary<string, object> copy = info.TransformItems[0];
            // A child element becomes a dictionary with its name under Type plus its attributes:
            // Copy From="a" To="b" gives Type Copy, From a, To b.
            Assert.Equal(new Dictionary<string, object> { { "Type", "Copy" }, { "From", "a" }, { "To", "b" } }, copy);
            IDictionary<string, object> move = info.TransformItems[1];
            // A Type attribute wins over the element name, so this Move element reads Rename.
            Assert.Equal("Rename", move["Type"]);
        }

        [Fact]
        public void ShippedConfigurationFallsBackToProcessNameAndVersion()
        {
            ApplicationInfo info = new ApplicationInfo();

            // Comparing with GetCurrentProcess keeps the test independent of which runner hosts
            // it.
            Assert.Equal(Process.GetCurrentProcess().ProcessName, info.Name);
            Assert.Equal("1.0", info.Version);
            Assert.Empty(info.TransformItems);
        }

        [Fact]
        public void MissingElementThrows()
        {
            // This file has no Version element, and the test expects the constructor to throw
            // NullReferenceException rather than fall back to a default.
            File.WriteAllText(this.configPath, "<App><Name/><SetupName/><VersionLevel/><TransformItems/></App>");

            Assert.Throws<NullReferenceException>(() => new ApplicationInfo());
        }

        /// <summary>
        /// Without the adapter's uninstall key a warning is logged; with it, the adapter in its
        /// install folder is started.
        /// </summary>
        [Fact]
        public void RunNcCloudAdapterWarnsWhenNotInstalledAndStartsItWhenInstalled()
        {
            const string keyPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{A12F97E0-5776-45D8-86BC-182B73B5DC37}_is1";
            const string warnings = "select * from Log where Type = 'Warning' and Text = '维宏云未安装！'";
            // Deleting first, with false meaning no error if the key is absent, forces the
            // not-installed branch; writing under HKLM needs administrator rights.
            Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            // Counted beforehand because the in-memory log is static and keeps entries from
            // earlier tests in the same process.
            int warned = Log.Query(warnings).Count();

            new ApplicationInfo().RunNcCloudAdapter = true;

            Assert.Equal(warned + 1, Log.Query(warnings).Count());

            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            // The adapter's executable name is a touch script, so the start shows up as its
            // .started file rather than through a process handle.
            string started = TouchScript.Create(Path.Combine(folder, "NcCloudAdapterUI.exe"));
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyPath))
                {
                    key.SetValue("InstallLocation", folder);
                }

                new ApplicationInfo().RunNcCloudAdapter = true;

                Assert.True(TouchScript.HasRun(started));
            }
            finally
            {
                // Removed in finally so that a failed assertion does not leave the key behind for
                // later runs.
                Registry.LocalMachine.DeleteSubKeyTree(keyPath, false);
            }
        }
    }
}
