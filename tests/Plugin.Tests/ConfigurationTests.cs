/*
 * Checks the plug-in's two configuration services against files in the test host's config folder.
 * Defaults are written out as base files, a saved config is read back, and an unreadable file is
 * passed over for the base file or the host's data.
 */
using System.IO;
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.App.Services;
using Serilog;
using Xunit;

namespace Plugin.Tests
{
    public class ConfigurationTests : TestHost
    {
        /// <summary>
        /// Each call builds a fresh service with its own CachingService, so every Get reads the
        /// files and sees no value cached by an earlier instance.
        /// </summary>
        private PluginConfigurationService NewPluginConfigurationService() =>
            new PluginConfigurationService(Host, new CachingService());

        [Fact]
        public void DefaultsAreWrittenAsBaseFileAndSavedConfigIsReadBack()
        {
            Assert.Equal("base", NewPluginConfigurationService().Get().OrganizationKey);
            Assert.Contains("<OrganizationKey>base</OrganizationKey>", File.ReadAllText(ConfigPath("base.config.xml")));
            Assert.False(File.Exists(ConfigPath("config.xml")));

            NewPluginConfigurationService().Save(new SystemPluginConfig { OrganizationKey = "org-42" });

            Assert.Equal("org-42", NewPluginConfigurationService().Get().OrganizationKey);
        }

        [Fact]
        public void UnreadableFilesArePassedOver()
        {
            WriteConfig("config.xml", "not xml");
            WriteConfig("base.config.xml", "<SystemPluginConfig><OrganizationKey>from-base</OrganizationKey></SystemPluginConfig>");
            Assert.Equal("from-base", NewPluginConfigurationService().Get().OrganizationKey);

            WriteConfig("front_info.xml", "<FrontInfo>");
            var logPath = Path.Combine(Root, "test.log");
            // The logger is disposed at the end of this block, which flushes the file sink before
            // the log is read below.
            using (var logger = new LoggerConfiguration().WriteTo.File(logPath).CreateLogger())
            {
                var service = new FrontInfoConfigurationService(Host, Host, new CachingService(), logger);
                // Even with front_info.xml malformed, the terminal id still comes from the host's
                // data.
                Assert.Equal(Data.Terminal.Id, service.Get().TerminalId);
            }

            Assert.Contains("front_info.xml can't be read", File.ReadAllText(logPath));
            Assert.Contains(Data.Terminal.Name, File.ReadAllText(ConfigPath("base.front_info.xml")));
        }
    }
}
