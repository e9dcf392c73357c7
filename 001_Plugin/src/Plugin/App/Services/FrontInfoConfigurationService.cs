/*
 * Supplies the defaults for the front-client info file, whose loading and saving live in
 * BaseConfigurationService and are keyed by the base and regular front-info file names. The
 * default is built live from the host terminal, its terminals group and the application version.
 * It fills the same fields that SaveFrontInfoWorker writes each hour.
 */
using LazyCache;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Services
{
    /// <summary>
    /// Сервис для работы с конфигурационным файлом информацией о фронте.
    /// </summary>
    public sealed class FrontInfoConfigurationService : BaseConfigurationService<FrontInfo>
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IOperationService _operationService;

        /// <inheritdoc />
        public FrontInfoConfigurationService(IPluginIntegrationService integrationService,
            IOperationService operationService, IAppCache appCache, ILogger logger) : base(
            integrationService, appCache, logger)
        {
            _integrationService = integrationService;
            _operationService = operationService;
        }

        /// <inheritdoc />
        protected override string BaseConfigFileName => "base.front_info.xml";

        /// <inheritdoc />
        protected override string ConfigFileName => "front_info.xml";

        /// <inheritdoc />
        protected override FrontInfo GetDefaultConfig()
        {
            // Terminal and group are read from the host when the default is built. Neither call is
            // guarded, so a host failure propagates to whoever asked for the default.
            var terminal = _operationService.GetHostTerminal();
            var terminalsGroup = _operationService.GetHostTerminalsGroup();

            return new FrontInfo
            {
                Version = _integrationService.GetApplicationVersion(),
                TerminalId = terminal.Id,
                TerminalName = terminal.Name,
                TerminalsGroupId = terminalsGroup.Id,
                TerminalsGroupName = terminalsGroup.Name
            };
        }
    }
}
