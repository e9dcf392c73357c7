// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// BIOS facts from IDeviceService.GetDeviceBIOS; GetUpdateAttributes sends each property as a
    /// Win32.BIOS.&lt;name&gt; attribute, and null properties are left out.
    /// </summary>
    public class DeviceBIOS
    {
        public string SMBIOSBIOSVersion { get; set; }
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
    }
}
