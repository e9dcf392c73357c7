/*
 * Request body of the connect call, holding the settings and device attributes.
 */
using Newtonsoft.Json;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class ConnectBody
    {
        [JsonProperty("attributes")]
        public UpdateAttributeBody[] Attributes { get; set; }
    }
}
