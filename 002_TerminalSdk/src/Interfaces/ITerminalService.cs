/*
 * Registers handlers for pushed config updates and for tasks created under a method name, and
 * reports back asynchronously, either completing a task with status and result or sending new
 * config.
 */
using System;
using System.Threading.Tasks;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Interfaces
{
    public interface ITerminalService
    {
        void OnConfigUpdated<TConfig>(Action<TConfig> handler) where TConfig : class;
        void OnTaskCreated<TPayload>(string methodName, Action<TerminalTask<TPayload>> handler) where TPayload : class;
        /// <summary>
        /// When filePath is omitted it is null, so the completion carries no file.
        /// </summary>
        Task TaskCompleteAsync<TResult>(Guid taskId, TerminalTaskStatus terminalTaskStatus, TResult result, string filePath = default(string)) where TResult : class;
        Task UpdateConfigAsync<TConfig>(TConfig config) where TConfig : class;
    }
}
