/*
 * Console example that connects to the server given as the first argument as component example,
 * for the terminal id given as the second. It prints each configuration received and answers each
 * echo task by completing it as successful with the task's own payload. It pushes each JSON line
 * typed as a new configuration until exit or end of input.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Serilog;
using Terminal.Sdk.Models;
using Terminal.Sdk.Services;

namespace Terminal.Sdk.Example
{
    /// <summary>
    /// Пример SDK: подключение компонента "example", печать конфигураций, выполнение задач "echo", отправка конфигурации.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Fewer than two arguments, or an id that is not a Guid, throws here before anything
            // connects.
            var settings = new TerminalSdkSettings
            {
                Server = args[0],
                TerminalId = Guid.Parse(args[1]),
                ComponentKey = "example",
                Attributes = new Dictionary<string, string> { { "Example.Started", DateTimeOffset.Now.ToString("O") } }
            };
            var logger = new LoggerConfiguration().CreateLogger();

            using (var terminalService = new TerminalService(logger, new DeviceService(logger), settings))
            {
                terminalService.OnConfigUpdated<Dictionary<string, string>>(config =>
                    Console.WriteLine($"Config received: {JsonConvert.SerializeObject(config)}"));
                terminalService.OnTaskCreated<Dictionary<string, string>>("echo", task =>
                {
                    Console.WriteLine($"Task {task.Id} received: {JsonConvert.SerializeObject(task.Payload)}");
                    // Wait blocks the task handler until the completion has been sent.
                    terminalService.TaskCompleteAsync(task.Id, TerminalTaskStatus.Success, task.Payload).Wait();
                });

                Console.WriteLine("Type a config as JSON to push it, or exit.");
                string line;

                // Lines are trimmed, so exit surrounded by spaces also stops; end of input gives
                // null and ends the loop as well.
                while ((line = Console.ReadLine()?.Trim()) != null && line != "exit")
                {
                    // A line that is not a JSON object of strings throws here, which ends the
                    // program and disposes the service.
                    terminalService.UpdateConfigAsync(JsonConvert.DeserializeObject<Dictionary<string, string>>(line)).Wait();
                    Console.WriteLine("Config pushed.");
                }
            }
        }
    }
}
