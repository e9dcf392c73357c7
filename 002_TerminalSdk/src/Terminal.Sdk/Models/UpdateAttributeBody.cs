/*
 * One key/value pair of the connect body; GetUpdateAttributes builds one per non-null attribute.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class UpdateAttributeBody
    {
        [JsonProperty("key")]
        public string Key { get; set; } = string.Empty;

        [JsonProperty("value")]
        public string Value { get; set; } = string.Empty;

    }
}
