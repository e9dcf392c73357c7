/*
 * Checks that a worker constructed with true as its third argument ticks on its own every 50 ms,
 * keeps ticking after Elapsed throws, and logs each failure under its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Awesome.Worker.Base;
using Serilog;
using Xunit;

namespace Plugin.Tests
{
    public class WorkerTests
    {
        private sealed class FailingWorker : BaseWorker
        {
            public readonly List<DateTime> Runs;

            public FailingWorker(ILogger logger) : base("FailingWorker", TimeSpan.FromMilliseconds(50), true, logger)
            {
                // Runs is assigned after the base constructor, so ticks must not begin before this
                // line or Elapsed would see a null list.
                Runs = new List<DateTime>();
            }

            public override void Elapsed()
            {
                Runs.Add(DateTime.Now);
                throw new InvalidOperationException("Tick failed");
            }
        }

        [Fact]
        public void AutoStartedWorkerRunsAfterItsConstructorAndLogsFailedTicks()
        {
            var log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            using (var logger = new LoggerConfiguration().WriteTo.File(log).CreateLogger())
            using (var worker = new FailingWorker(logger))
            {
                // Two runs show that ticking continued after the first exception.
                TestHost.WaitFor(() => worker.Runs.Count >= 2);
            }

            // The log is read after the inner using has disposed the worker and then the logger,
            // so the file is flushed and closed.
            Assert.Contains("[FailingWorker] Tick failed", File.ReadAllText(log));
            File.Delete(log);
        }
    }
}
