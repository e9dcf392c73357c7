using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    /// <summary>
    /// Envelope read first for every message. Method selects the route, "update_config" or
    /// "create_task".
    /// </summary>
    public class TerminalMessage
    {
        [JsonProperty("method")]
        public string Method { get; set; }
    }
}
