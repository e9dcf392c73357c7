// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace

namespace Terminal.Sdk.Models
{
    /// <summary>
    /// Disk drive facts from GetDeviceDiskDrive; each property becomes a
    /// Win32.DiskDrive.&lt;name&gt; attribute, and a null value is dropped from the connect body.
    /// </summary>
    public class DeviceDiskDrive
    {
        public string Partitions { get; set; }
        public string DeviceID { get; set; }
        public string Model { get; set; }
        public string Size { get; set; }
        public string Caption { get; set; }
        public string SerialNumber { get; set; }
    }
}
