using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Bravevia.Phoenix.Framework;
using Xunit;

namespace Startup.Tests
{
    /// <summary>
    /// TestManager is static and its worker runs one script at a time, so each run waits for the
    /// exit codes it hands to the application before the next one starts.
    /// </summary>
    public class TestManagerTests
    {
        class Recorder : IApplication
        {
            public readonly BlockingCollection<int> ExitCodes = new BlockingCollection<int>();

            public void SendMajor(SendOrPostCallback callback, object state)
            {
                this.ExitCodes.Add((int)state);
            }
        }

        static string Script(string code)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lua");
            File.WriteAllText(path, code);
            return path;
        }

        static int[] Run(string driver, string circle, int exitCodes)
        {
            Recorder recorder = new Recorder();
            Runtime.Instance.Application = recorder;
            TestManager.Run(driver, circle);
            return Enumerable.Range(0, exitCodes).Select(i =>
            {
                int code;
                Assert.True(recorder.ExitCodes.TryTake(out code, 30000), "no exit code reached the application");
                return code;
            }).ToArray();
        }

        [Fact]
        public void PassingDriverExitsWithZero()
        {
            Assert.Equal(new[] { 0 }, Run(Script("return true"), null, 1));
        }

        [Fact]
        public void FailingDriverExitsWithOne()
        {
            Assert.Equal(new[] { 1 }, Run(Script("return false"), null, 1));
            Assert.Equal(new[] { 1 }, Run(Script("local done = true"), null, 1));
            // The error is reported once by the worker and once on its completion.
            Assert.Equal(new[] { 1, 1 }, Run(Script("error('driver failed')"), null, 2));
            Assert.Throws<Exception>(() => TestManager.Run("", null));
        }

        [Fact]
        public void CircleScriptTicksWithTheTimerPeriod()
        {
            Assert.Throws<Exception>(() => TestManager.Run(Script("return true"), Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lua")));

            // The driver waits for the first tick, then passes; the tick fails once and has already ended the run with 1.
            string failed = Path.GetTempFileName();
            File.Delete(failed);
            Assert.Equal(1, Run(Script(WaitForTick(failed) + "local t = os.clock() + 0.5 repeat until os.clock() > t return true"),
                Script("function OnTimer(ms) if failed then return end failed = true " + Tick(failed) + "error('tick failed') end"), 2)[0]);

            string ticked = Path.GetTempFileName();
            File.Delete(ticked);
            Assert.Equal(new[] { 0 }, Run(Script(WaitForTick(ticked) + "return ms == '100'"), Script("function OnTimer(ms) " + Tick(ticked) + "end"), 1));
        }

        static string Tick(string path)
        {
            return string.Format("local f = io.open('{0}', 'w') f:write(ms) f:close() ", path);
        }

        static string WaitForTick(string path)
        {
            return string.Format("local ms repeat local f = io.open('{0}') if f then ms = f:read('a') f:close() end until ms and ms ~= '' ", path);
        }
    }
}
