/*
 * Common task fields read from JSON. A task expires RelativeExpiration seconds after CreatedAt,
 * which is 3600 when the field is missing. A task without a status counts as Success, so connect
 * replay skips it.
 */
using Newtonsoft.Json;
using System;

// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
    public class TerminalTask
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("method")]
        public string Method { get; set; } = String.Empty;

        [JsonProperty("status")]
        public TerminalTaskStatus Status { get; set; } = TerminalTaskStatus.Success;

        [JsonProperty("created_at")]
        public DateTimeOffset CreatedAt { get; set; }

        [JsonProperty("relative_expiration")]
        public int RelativeExpiration { get; set; } = (int)TimeSpan.FromHours(1).TotalSeconds;
    }
}
