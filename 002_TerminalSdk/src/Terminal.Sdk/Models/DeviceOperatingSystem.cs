// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace

namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// Operating system facts from GetDeviceOperatingSystem; GetUpdateAttributes copies each
    /// property into a Win32.OperatingSystem.&lt;name&gt; attribute, and the connect body skips
    /// null ones.
    /// </summary>
    public class DeviceOperatingSystem
    {
        public string OperatingSystem { get; set; }
        public string Organization { get; set; }
        public string BuildNumber { get; set; }
        public string RegisteredUser { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
    }
}
