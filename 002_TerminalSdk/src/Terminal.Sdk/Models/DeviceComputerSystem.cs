// ReSharper disable InconsistentNaming
// ReSharper disable once CheckNamespace
namespace Terminal.Sdk.Models
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
    /// <summary>
    /// Computer system facts from GetDeviceComputerSystem; each property becomes a
    /// Win32.ComputerSystem.&lt;name&gt; attribute unless it is null.
    /// </summary>
    public class DeviceComputerSystem
    {
        public string Domain { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Name { get; set; }
        public string PrimaryOwnerName { get; set; }
        /// <summary>
        /// A string like every field here, copied into the attributes without parsing.
        /// </summary>
        public string TotalPhysicalMemory { get; set; }
    }
}
