/*
 * JSON body for completing a task: a status plus a result of caller-chosen reference type TResult.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class CompleteTaskBody<TResult>
        where TResult : class
    {
        [JsonProperty("status")]
        public TerminalTaskStatus Status { get; set; }

        [JsonProperty("result")]
        public TResult Result { get; set; }
    }
}
