/*
 * Connect response with the component id, broker settings, stored config and tasks. Tasks defaults
 * to an empty array, so a response without a tasks field replays nothing.
 */
using System;
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class ConnectDTO
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("rabbit_mq_config")]
        public RabbitMqConfig RabbitMqConfig { get; set; }

        [JsonProperty("config")]
        public ComponentConfig Config { get; set; }

        [JsonProperty("tasks")]
        public TerminalTask<object>[] Tasks { get; set; } = Array.Empty<TerminalTask<object>>();
    }
}
