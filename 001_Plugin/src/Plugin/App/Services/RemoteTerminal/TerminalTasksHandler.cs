/*
 * Handles two kinds of tasks from the terminals' management server. The constructor subscribes one
 * handler for "load_log" and one for "notification" through ITerminalService. Each handler does
 * its work on the host, then reports the task as successful and blocks on Wait until that report
 * ends.
 */
using System.IO;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Plugin.App.Services.RemoteTerminal
{
    /// <summary>
    /// Обработчик задач сервера управления терминалами.
    /// </summary>
    [Precreation]
    public class TerminalTasksHandler : IEventsHandler
    {
        private readonly ITerminalService _terminalService;
        private readonly IOperationService _operationService;
        private readonly IPluginIntegrationService _integrationService;

        public TerminalTasksHandler(ITerminalService terminalService, IOperationService operationService,
            IPluginIntegrationService integrationService)
        {
            _terminalService = terminalService;
            _operationService = operationService;
            _integrationService = integrationService;

            _terminalService.OnTaskCreated<LoadLogTaskPayload>("load_log", OnLoadLogTaskCreated);
            _terminalService.OnTaskCreated<NotificationTaskPayload>("notification", OnNotificationTaskCreated);
        }

        public void Dispose()
        {
        }

        #region Event handlers

        private void OnLoadLogTaskCreated(TerminalTask<LoadLogTaskPayload> task)
        {
            // Path.GetFileName keeps only the last part of the requested name, so "../x/app.log"
            // becomes "app.log" and only files directly in Logs can be sent.
            var filePath = Path.Combine(_integrationService.GetDataStorageDirectoryPath(), "Logs",
                Path.GetFileName(task.Payload.FileName));

            if (!File.Exists(filePath))
            {
                // Thrown before TaskCompleteAsync, so this code reports no status for the task.
                throw new FileNotFoundException("Log file not found.", task.Payload.FileName);
            }

            // The payload goes back unchanged, with the file path; if this call fails, Wait
            // rethrows the error wrapped in an AggregateException.
            _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Success, task.Payload, filePath).Wait();
        }

        private void OnNotificationTaskCreated(TerminalTask<NotificationTaskPayload> task)
        {
            // Matching is exact and case-sensitive, so "Error", an unknown type or a null type all
            // become a plain notification.
            switch (task.Payload.Type)
            {
                case "error":
                    _operationService.AddErrorMessage(task.Payload.Message);
                    break;
                case "warning":
                    _operationService.AddWarningMessage(task.Payload.Message);
                    break;
                default:
                    _operationService.AddNotificationMessage(task.Payload.Message);
                    break;
            }

            _terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Success, task.Payload).Wait();
        }

        #endregion
    }
}
