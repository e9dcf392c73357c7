/*
 * Pairs a key with typed data, serialized under the JSON names "key" and "data".
 */
using Newtonsoft.Json;

namespace Terminal.Sdk.Models
{
    public class UpdateConfig<TData> where TData : class
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("data")]
        public TData Data { get; set; }
    }
}
