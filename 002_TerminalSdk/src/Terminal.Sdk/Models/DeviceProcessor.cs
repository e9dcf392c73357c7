// ReSharper disable InconsistentNaming

// ReSharper disable once CheckNamespace

namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// Processor facts from GetDeviceProcessor; each property is sent as a
    /// Win32.Processor.&lt;name&gt; attribute. MaxClockSpeed stays a string and is sent without
    /// parsing, and null values are skipped.
    /// </summary>
    public class DeviceProcessor
    {
        public string Caption { get; set; }
        public string DeviceID { get; set; }
        public string Manufacturer { get; set; }
        public string MaxClockSpeed { get; set; }
        public string Name { get; set; }
        public string SocketDesignation { get; set; }
    }
}
