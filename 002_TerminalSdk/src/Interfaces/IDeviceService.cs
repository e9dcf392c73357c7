/*
 * Declares device queries: the MAC address, a device GUID, typed descriptors for processor,
 * enclosure, computer system, OS, disk and BIOS, and whether Win32 process instances are
 * accessible.
 */
using System;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Interfaces
{
    public interface IDeviceService
    {
        string TryGetMacAddress();
        Guid TryGetDeviceGuid();
        DeviceProcessor GetDeviceProcessor();
        DeviceSystemEnclosure GetDeviceSystemEnclosure();
        DeviceComputerSystem GetDeviceComputerSystem();
        DeviceOperatingSystem GetDeviceOperatingSystem();
        DeviceDiskDrive GetDeviceDiskDrive();
        DeviceBIOS GetDeviceBIOS();
        bool CheckAccessWin32ProcessInstances();
    }
}
