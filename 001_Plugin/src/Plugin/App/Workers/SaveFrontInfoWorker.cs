/*
 * Rewrites the front-info configuration every hour from the host terminal, its terminals group and
 * the application version. The stored file therefore follows later changes to those host values.
 * The timer comes from the worker base and is started by the constructor. A failing pass is logged
 * and does not stop the worker.
 */
using System;
using Awesome.Worker.Base;
using Plugin.App.Models.Configs;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Services;
using Resto.Front.Api;
using Serilog;

namespace Plugin.App.Workers
{
    /// <summary>
    /// Воркер для сохранения информации о фронте.
    /// </summary>
    [Precreation]
    public class SaveFrontInfoWorker : BaseWorker, IWorker
    {
        private readonly IPluginIntegrationService _integrationService;
        private readonly IOperationService _operationService;
        private readonly BaseConfigurationService<FrontInfo> _frontInfoService;

        /// <inheritdoc />
        public SaveFrontInfoWorker(ILogger logger, IPluginIntegrationService integrationService,
            IOperationService operationService, BaseConfigurationService<FrontInfo> frontInfoService) : base(
            nameof(SaveFrontInfoWorker), TimeSpan.FromHours(1d), false, logger)
        {
            _integrationService = integrationService;
            _operationService = operationService;
            _frontInfoService = frontInfoService;

            // Start is called last so every field is assigned before the first Elapsed can run.
            Start();
        }

        /// <inheritdoc />
        public override void Elapsed()
        {
            try
            {
                var terminal = _operationService.GetHostTerminal();
                var terminalsGroup = _operationService.GetHostTerminalsGroup();

                // Builds the same field set as FrontInfoConfigurationService.GetDefaultConfig.
                // Keep the two in step when FrontInfo gains or loses properties.
                _frontInfoService.Save(new FrontInfo
                {
                    Version = _integrationService.GetApplicationVersion(),
                    TerminalId = terminal.Id,
                    TerminalName = terminal.Name,
                    TerminalsGroupId = terminalsGroup.Id,
                    TerminalsGroupName = terminalsGroup.Name
                });
            }
            catch (Exception e)
            {
                Logger.Error(e, e.Message);
            }
        }
    }
}
