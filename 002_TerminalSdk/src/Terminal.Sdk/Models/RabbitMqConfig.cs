/*
 * Broker settings delivered inside the connect response. TerminalService copies host, port,
 * virtual host, user and password into a RabbitMQ ConnectionFactory. String fields missing from
 * the JSON stay empty rather than null.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class RabbitMqConfig
    {
        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("user")]
        public string User { get; set; } = string.Empty;

        [JsonProperty("password")]
        public string Password { get; set; } = string.Empty;

        [JsonProperty("vhost")]
        public string Vhost { get; set; } = string.Empty;

        [JsonProperty("host")]
        public string Host { get; set; } = string.Empty;
    }
}
