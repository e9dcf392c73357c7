// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace

namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// Enclosure facts from GetDeviceSystemEnclosure; every property becomes a
    /// Win32.SystemEnclosure.&lt;name&gt; attribute. If the query throws, no entry from this group
    /// reaches the dictionary.
    /// </summary>
    public class DeviceSystemEnclosure
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string LockPresent { get; set; }
        public string SerialNumber { get; set; }
        public string SMBIOSAssetTag { get; set; }
        public string SecurityStatus { get; set; }
    }
}
