/*
 * Adds the typed payload; OnTaskCreated reads matching messages as this type.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class TerminalTask<TPayload> : TerminalTask
        where TPayload : class
    {
        [JsonProperty("payload")]
        public TPayload Payload { get; set; }
    }
}
