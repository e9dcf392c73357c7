/*
 * JSON payload of a load-log task, holding the file name under key file_name.
 */
using Newtonsoft.Json;

namespace Plugin.App.Services.RemoteTerminal
{
    public class LoadLogTaskPayload
    {
        #region Properties

        [JsonProperty("file_name")] public string FileName { get; set; }

        #endregion
    }
}
