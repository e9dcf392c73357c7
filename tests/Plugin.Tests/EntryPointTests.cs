/*
 * Runs the plug-in's start and stop against the test host. Constructing EntryPoint must write
 * front_info.xml, add the support button and register TerminalSdkSettings with host, plug-in and
 * organisation attributes. Disposing it must remove the button and leave one log file with a ping
 * warning and the organisation key.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using Terminal.Sdk.Models;
using Xunit;

namespace Plugin.Tests
{
    public class EntryPointTests : TestHost
    {
        [Fact]
        public void StartSavesFrontInfoLogsWithTagsAndJoinsSupportButtonUntilDispose()
        {
            WriteConfig("config.xml", "<SystemPluginConfig><OrganizationKey>org-42</OrganizationKey></SystemPluginConfig>");

            var plugin = new EntryPoint();

            var frontInfo = File.ReadAllText(ConfigPath("front_info.xml"));
            Assert.Contains(Data.Terminal.Id.ToString(), frontInfo);
            Assert.Contains(Data.TerminalsGroup.Name, frontInfo);
            Assert.Contains("Поддержка", Host.Buttons.Keys);

            // The container is read from the static Sdk.Wpf.PluginContext, so this works only
            // because constructing EntryPoint put it there.
            var settings = Sdk.Wpf.PluginContext.Container.Resolve<TerminalSdkSettings>();
            Assert.Equal(Data.Terminal.Id, settings.TerminalId);
            Assert.Equal("iiko-braleria-system", settings.ComponentKey);
            Assert.Equal(Data.Restaurant.LegalName, settings.Attributes["Restaurant.LegalName"]);
            Assert.Equal("ru-RU", settings.Attributes["Terminal.Settings.Culture.Name"]);
            Assert.Equal("01:00:00", settings.Attributes["Terminal.Settings.DefaultDeliveryDuration"]);
            Assert.Equal("0.2.1.59-market", settings.Attributes["Plugin.iiko-braleria-system.Version"]);
            Assert.Equal("org-42", settings.Attributes["Organization.Key"]);

            plugin.Dispose();

            Assert.Empty(Host.Buttons);
            // Single fails unless the Logs folder holds exactly one file.
            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(Data.DataStorageDirectory, "Logs")).Single());
            Assert.Contains("[WRN] Ping", log);
            Assert.Contains("OrganizationKey: \"org-42\"", log);
        }
    }
}
