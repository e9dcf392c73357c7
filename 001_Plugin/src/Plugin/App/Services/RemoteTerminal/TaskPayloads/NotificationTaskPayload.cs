/*
 * JSON payload of a notification task: message text and a type string, under keys message and
 * type.
 */
using Newtonsoft.Json;

namespace Plugin.App.Services.RemoteTerminal
{
    public class NotificationTaskPayload
    {
        #region Properties

        [JsonProperty("message")] public string Message { get; set; }

        [JsonProperty("type")] public string Type { get; set; }

        #endregion
    }
}
