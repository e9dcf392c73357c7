/*
 * Names the system configuration files and supplies fallback values for the plugin configuration.
 * No logger is passed to the base class. FrontPlugin.GetTags resolves this service to build the
 * logger's tags, so this service cannot itself depend on that logger.
 */
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис для работы с системной конфигурацией плагина.
    /// </summary>
    public sealed class PluginConfigurationService : BaseConfigurationService<SystemPluginConfig>
    {
        /// <inheritdoc />
        public PluginConfigurationService(IPluginIntegrationService integrationService, IAppCache appCache)
            : base(integrationService, appCache, null)
        {
        }

        /// <inheritdoc />
        protected override string BaseConfigFileName => "base.config.xml";

        /// <inheritdoc />
        protected override string ConfigFileName => "config.xml";

        /// <inheritdoc />
        protected override SystemPluginConfig GetDefaultConfig()
        {
            // OrganizationKey becomes both the logger tag in GetTags and the Organization.Key
            // terminal attribute. TerminalServer becomes TerminalSdkSettings.Server.
            return new SystemPluginConfig
            {
                OrganizationKey = "base",
                TerminalServer = "http://203.0.113.10:5341"
            };
        }
    }
}
