/*
 * Base class for the plugin tests: each test instance loads host data from host.json, points its
 * config and data directories into a fresh temporary Root and builds a Host from it. Dispose
 * recursively deletes Root, and WaitFor polls a condition with a 20-second limit. The assembly
 * attribute runs all tests one at a time.
 */
using System;
using System.IO;
using System.Threading;
using FrontHost;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    /// <summary>The stand-in host's sample data, in a directory of the test's own.</summary>
    public abstract class TestHost : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory.
        /// </summary>
        protected readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        protected readonly HostData Data;
        protected readonly Host Host;

        protected TestHost()
        {
            // host.json is read from the working directory.
            Data = JsonConvert.DeserializeObject<HostData>(File.ReadAllText("host.json"));
            Data.ConfigsDirectory = Path.Combine(Root, "Config");
            Data.DataStorageDirectory = Path.Combine(Root, "Data");
            Host = new Host(Data);
            Directory.CreateDirectory(Root);
        }

        protected string ConfigPath(string fileName) => Path.Combine(Data.ConfigsDirectory, fileName);

        protected void WriteConfig(string fileName, string text)
        {
            // The Config directory is not created at startup, so it is created on the first write.
            Directory.CreateDirectory(Data.ConfigsDirectory);
            File.WriteAllText(ConfigPath(fileName), text);
        }

        public virtual void Dispose() => Directory.Delete(Root, true);

        public static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(20);
            // The condition is checked before the deadline, so a condition that becomes true late
            // still passes; polling is every 100 ms.
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Timed out.");
                Thread.Sleep(100);
            }
        }
    }
}
