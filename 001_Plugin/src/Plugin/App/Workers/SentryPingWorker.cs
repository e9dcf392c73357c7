/*
 * Once an hour, writes a warning-level "Ping" log event stamped with the current local time and
 * offset. Each running plugin thus produces a regular entry in the configured log sinks.
 */
using System;
using Awesome.Worker.Base;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Serilog;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Воркер для пинга сентри.
    /// </summary>
    [Precreation]
    public class SentryPingWorker : BaseWorker, IWorker
    {
        /// <inheritdoc />
        public SentryPingWorker(ILogger logger) : base(nameof(SentryPingWorker), TimeSpan.FromHours(1d), false,
            logger)
        {
            Start();
        }

        /// <inheritdoc />
        public override void Elapsed()
        {
            try
            {
                // PingTime is passed as a structured Serilog property, not formatted into the
                // message text.
                Logger.Warning("Ping {PingTime}", DateTimeOffset.Now);
            }
            catch (Exception e)
            {
                Logger.Error(e, e.Message);
            }
        }
    }
}
