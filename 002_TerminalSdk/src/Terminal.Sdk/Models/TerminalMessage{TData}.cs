/*
 * Envelope adding a typed data field to the method name that pipelines filter on.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class TerminalMessage<TData> : TerminalMessage
        where TData : class
    {
        [JsonProperty("data")]
        public TData Data { get; set; }
    }
}
