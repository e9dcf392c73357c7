/*
 * Integration tests that run the plugin and the terminal SDK against a local HTTP server started
 * on a free loopback port. The first test writes the plugin's config, queues tasks for the host's
 * terminal and checks each task's final status, the reported organization attribute and the
 * messages the host shows. The second starts a TerminalService while the server is down, restarts
 * the server and checks that configs flow both ways. Tests that restart the server replace
 * _server, so Dispose always releases the latest instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;
using Terminal.Sdk.Services;
using TerminalServer;
using Xunit;

namespace Plugin.Tests
{
    /// <summary>Against the management server's stand-in and the local RabbitMQ broker.</summary>
    public class RemoteTerminalTests : TestHost
    {
        private const string Component = "iiko-braleria-system";
        private readonly string _url;
        private Server _server;

        public RemoteTerminalTests()
        {
            // Binding to port 0 makes the OS pick a free loopback port; the listener is stopped
            // right away so that Server can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _url = $"http://127.0.0.1:{((IPEndPoint) listener.LocalEndpoint).Port}";
            listener.Stop();
            _server = new Server(_url, Path.Combine(Root, "server"));
        }

        public override void Dispose()
        {
            // The server is disposed before base.Dispose recursively deletes Root, which contains
            // the server's directory.
            _server.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Queues a task for the host's terminal and Component, looks it up by the returned key and
        /// polls until it leaves InProcess; relativeExpiration 0 queues an already-expired task.
        /// </summary>
        private TerminalTaskStatus Run(string method, object payload, int relativeExpiration = 3600)
        {
            var task = _server.Tasks[_server.CreateTask(Data.Terminal.Id, Component, method, JToken.FromObject(payload), relativeExpiration)];
            WaitFor(() => task.Task.Status != TerminalTaskStatus.InProcess);
            return task.Task.Status;
        }

        [Fact]
        public void PluginConnectsAndHandlesItsTasks()
        {
            // The config must exist before EntryPoint is constructed, so the plugin starts with
            // this organization key and server URL.
            WriteConfig("config.xml", $"<SystemPluginConfig><OrganizationKey>org-42</OrganizationKey><TerminalServer>{_url}</TerminalServer></SystemPluginConfig>");
            // This task is queued before the plugin exists, so it checks that tasks waiting on the
            // server are picked up at connect.
            var waiting = _server.Tasks[_server.CreateTask(Data.Terminal.Id, Component, "load_log",
                JToken.FromObject(new { file_name = $"log-{DateTime.Now:yyyyMMdd}.txt" }), 3600)];

            var plugin = new EntryPoint();
            try
            {
                WaitFor(() => waiting.Task.Status != TerminalTaskStatus.InProcess);
                Assert.Equal("org-42", _server.Attributes[Data.Terminal.Id]["Organization.Key"]);
                Assert.Equal(TerminalTaskStatus.Success, waiting.Task.Status);
                // The result file is today's log, which should hold a warning-level "Ping" entry.
                Assert.Contains("[WRN] Ping", File.ReadAllText(waiting.ResultFile));

                // Waiting until the plugin listens makes the later tasks arrive live rather than
                // at connect.
                WaitFor(() => _server.IsListening(Data.Terminal.Id, Component));
                Assert.Equal(TerminalTaskStatus.Failed, Run("load_log", new { file_name = "missing.txt" }));
                // A relative path that leaves the log directory fails like a missing file.
                Assert.Equal(TerminalTaskStatus.Failed, Run("load_log", new { file_name = "../../Config/config.xml" }));
                Assert.Equal(TerminalTaskStatus.Success, Run("notification", new { message = "Смена закрыта", type = "warning" }));
                Assert.Equal(TerminalTaskStatus.Success, Run("notification", new { message = "Нет связи с ККТ", type = "error" }));
                // With expiration 0 the task fails and its message is not shown, so it is absent
                // from Host.Messages below.
                Assert.Equal(TerminalTaskStatus.Failed, Run("notification", new { message = "Просрочено", type = "error" }, 0));
                Assert.Equal(TerminalTaskStatus.Success, Run("notification", new { message = "Касса обновлена" }));
                // Messages appear in task order, prefixed by their type, or by "Notification" when
                // no type is given.
                Assert.Equal(new[] { "Warning: Смена закрыта", "Error: Нет связи с ККТ", "Notification: Касса обновлена" }, Host.Messages);
            }
            finally
            {
                plugin.Dispose();
            }
        }

        /// <summary>A device whose data waits for the test's subscription: the connect answer's config goes to subscribers of that moment.</summary>
        private sealed class SubscribedFirstDevice : IDeviceService
        {
            public readonly ManualResetEventSlim Subscribed = new ManualResetEventSlim();
            /// <summary>
            /// Blocks the MAC lookup for up to 20 s until the test has subscribed, and returns null
            /// on timeout.
            /// </summary>
            public string TryGetMacAddress() => Subscribed.Wait(20000) ? "02:00:00:00:00:01" : null;
            public Guid TryGetDeviceGuid() => Guid.Empty;
            public DeviceProcessor GetDeviceProcessor() => new DeviceProcessor();
            public DeviceSystemEnclosure GetDeviceSystemEnclosure() => new DeviceSystemEnclosure();
            public DeviceComputerSystem GetDeviceComputerSystem() => new DeviceComputerSystem();
            public DeviceOperatingSystem GetDeviceOperatingSystem() => new DeviceOperatingSystem();
            public DeviceDiskDrive GetDeviceDiskDrive() => new DeviceDiskDrive();
            public DeviceBIOS GetDeviceBIOS() => new DeviceBIOS();
            public bool CheckAccessWin32ProcessInstances() => false;
        }

        /// <summary>The server is down at the terminal's start; a config of the wrong type comes before the pushed one.</summary>
        [Fact]
        public async Task ConfigsReachTheTerminalAndTheServer()
        {
            var terminalId = Guid.NewGuid();
            var device = new SubscribedFirstDevice();
            var configs = new BlockingCollection<Dictionary<string, string>>();
            var settings = new TerminalSdkSettings
            {
                Server = _url, TerminalId = terminalId, ComponentKey = "sdk", Attributes = new Dictionary<string, string>()
            };
            // Stops the server so that the service starts while it is unreachable.
            _server.Dispose();

            using (var service = new TerminalService(new LoggerConfiguration().CreateLogger(), device, settings))
            {
                service.OnConfigUpdated<Dictionary<string, string>>(configs.Add);
                // The handler is registered before the device is released, so the first config is
                // not missed.
                device.Subscribed.Set();
                // Gives the service a second of failed attempts against the stopped server.
                Thread.Sleep(1000);
                _server = new Server(_url, Path.Combine(Root, "server"));
                // This config is stored before the terminal reconnects and is expected to arrive
                // with the connect answer.
                _server.PushConfig(terminalId, "sdk", new JObject { ["mode"] = "stored" });
                Assert.True(configs.TryTake(out var stored, 20000));
                Assert.Equal("stored", stored["mode"]);

                WaitFor(() => _server.IsListening(terminalId, "sdk"));
                // An object value does not fit Dictionary<string, string>; the next take must
                // return "pushed", so this config never reaches the handler.
                _server.PushConfig(terminalId, "sdk", new JObject { ["mode"] = new JObject() });
                _server.PushConfig(terminalId, "sdk", new JObject { ["mode"] = "pushed" });
                Assert.True(configs.TryTake(out var pushed, 20000));
                Assert.Equal("pushed", pushed["mode"]);

                await service.UpdateConfigAsync(new Dictionary<string, string> { ["mode"] = "from-terminal" });
                // A config sent from the terminal is stored on the server under the terminal id
                // and component key.
                Assert.Equal("from-terminal", (string) _server.Configs[(terminalId, "sdk")]["mode"]);
            }
        }
    }
}
