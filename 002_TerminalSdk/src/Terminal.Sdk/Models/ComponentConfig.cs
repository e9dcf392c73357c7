/*
 * Component configuration from the connect response; TerminalService replays it as an
 * update_config message only when Key matches the component key exactly.
 */
using Newtonsoft.Json;
using System;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class ComponentConfig
    {
        [JsonProperty("terminal_id")]
        public Guid? TerminalId { get; set; }

        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data")]
        public object Data { get; set; }

        [JsonProperty("updated_at")]
        public DateTimeOffset? UpdatedAt { get; set; }
    }
}
