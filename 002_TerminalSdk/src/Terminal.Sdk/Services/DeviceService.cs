/*
 * Builds a repeatable machine identifier from hardware and OS properties read through WMI. Each
 * Get* method queries one WMI class through TryGetDevice, which takes the first instance returned
 * and passes it to a lambda that copies named properties into a model object. On any failure,
 * TryGetDevice logs the error and returns a freshly constructed empty model. TryGetDeviceGuid
 * joins selected fields from six such models and the first active non-loopback MAC address, hashes
 * the text with SHA-256, and seeds a Random that fills the 16 GUID bytes.
 * CheckAccessWin32ProcessInstances separately reports whether Win32_Process instances can be
 * enumerated.
 */
using System;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Serilog;
using Terminal.Sdk.Interfaces;
using Terminal.Sdk.Models;

namespace Terminal.Sdk.Services
{
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// Passed to every DeviceObject.TryGetValue call and used for all error reporting; it is
        /// the only state the service holds.
        /// </summary>
        private readonly ILogger _logger;

        public DeviceService(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Попытка сгенерировать Guid устройства
        /// </summary>
        public Guid TryGetDeviceGuid()
        {
            // Any exception in the steps below is logged and turned into Guid.Empty, so callers
            // should treat Guid.Empty as failure.
            try
            {
                // Each getter catches its own errors and returns a default model, so a missing or
                // inaccessible WMI class does not abort the GUID; it only removes that class's
                // fields from the input.
                var deviceProcessor = GetDeviceProcessor();
                var deviceSystemEnclosure = GetDeviceSystemEnclosure();
                var deviceComputerSystem = GetDeviceComputerSystem();
                var deviceOperatingSystem = GetDeviceOperatingSystem();
                var deviceDiskDrive = GetDeviceDiskDrive();
                var deviceBios = GetDeviceBIOS();

                // Field order is part of the identity: reordering, adding or removing a term
                // changes the text and therefore the GUID for every device. Null members
                // concatenate as empty strings in C#, so a missing value drops out instead of
                // throwing.
                var hash = deviceProcessor.Name + deviceProcessor.Manufacturer
                    + deviceSystemEnclosure.SerialNumber + deviceSystemEnclosure.Manufacturer
                    + deviceComputerSystem.Model + deviceComputerSystem.Manufacturer
                    + deviceOperatingSystem.SerialNumber
                    + deviceDiskDrive.SerialNumber
                    + deviceBios.SerialNumber
                    + TryGetMacAddress();

                var bytes = Encoding.UTF8.GetBytes(hash);

                var sha256 = new SHA256Managed();
                // Only the first four bytes of the 32-byte digest become the seed, read in the
                // machine's byte order; for example, a digest starting 01 00 00 00 gives seed 1 on
                // a little-endian machine.
                var seed = BitConverter.ToInt32(sha256.ComputeHash(bytes), 0);
                // The same seed gives the same byte sequence from the same Random implementation,
                // which is what makes the GUID repeat for identical hardware input.
                var random = new Random(seed);

                var buffer = new byte[16];

                random.NextBytes(buffer);

                // The Guid(byte[]) constructor requires exactly 16 bytes, which matches the buffer
                // size above.
                return new Guid(buffer);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Попытка получить MAC адрес
        /// </summary>
        public string TryGetMacAddress()
        {
            try
            {
                // Keeps interfaces that are up and are not loopback, formats each physical address
                // as uppercase two-digit hex joined by colons (bytes 0x00, 0x1A, 0x2B give
                // "00:1A:2B"), and returns the first in enumeration order. The result is null when
                // no interface qualifies, and an interface with no address bytes yields an empty
                // string.
                return NetworkInterface
                .GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(item => item.GetPhysicalAddress()
                    .GetAddressBytes()
                    .Select(address => address.ToString("X2"))
                    .ToArray())
                .Select(item => string.Join(":", item))
                .FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                // Errors give an empty string, unlike the null returned when no interface matches;
                // both add nothing to the GUID input.
                return string.Empty;
            }
        }

        /// <summary>
        /// Попытка получить Win32_Processor
        /// </summary>
        public DeviceProcessor GetDeviceProcessor()
        {
            // Only the first processor instance is read, because TryGetDevice takes the first
            // result; property names come from the model so the WMI name and the model member stay
            // in step.
            return TryGetDevice<DeviceProcessor>("Win32_Processor", device =>
            {
                return new DeviceProcessor()
                {
                    Caption = device.TryGetValue(nameof(DeviceProcessor.Caption), _logger),
                    DeviceID = device.TryGetValue(nameof(DeviceProcessor.DeviceID), _logger),
                    Manufacturer = device.TryGetValue(nameof(DeviceProcessor.Manufacturer), _logger),
                    MaxClockSpeed = device.TryGetValue(nameof(DeviceProcessor.MaxClockSpeed), _logger),
                    Name = device.TryGetValue(nameof(DeviceProcessor.Name), _logger),
                    SocketDesignation = device.TryGetValue(nameof(DeviceProcessor.SocketDesignation), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка получить Win32_SystemEnclosure
        /// </summary>
        public DeviceSystemEnclosure GetDeviceSystemEnclosure()
        {
            // TryGetDevice reads only the first enclosure instance; its SerialNumber and
            // Manufacturer feed the device GUID.
            return TryGetDevice<DeviceSystemEnclosure>("Win32_SystemEnclosure", device =>
            {
                return new DeviceSystemEnclosure()
                {
                    Manufacturer = device.TryGetValue(nameof(DeviceSystemEnclosure.Manufacturer), _logger),
                    Model = device.TryGetValue(nameof(DeviceSystemEnclosure.Model), _logger),
                    LockPresent = device.TryGetValue(nameof(DeviceSystemEnclosure.LockPresent), _logger),
                    SerialNumber = device.TryGetValue(nameof(DeviceSystemEnclosure.SerialNumber), _logger),
                    SMBIOSAssetTag = device.TryGetValue(nameof(DeviceSystemEnclosure.SMBIOSAssetTag), _logger),
                    SecurityStatus = device.TryGetValue(nameof(DeviceSystemEnclosure.SecurityStatus), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка получить Win32_ComputerSystem
        /// </summary>
        public DeviceComputerSystem GetDeviceComputerSystem()
        {
            // TryGetDevice reads only the first instance; Model and Manufacturer feed the device
            // GUID.
            return TryGetDevice<DeviceComputerSystem>("Win32_ComputerSystem", device =>
            {
                return new DeviceComputerSystem()
                {
                    Domain = device.TryGetValue(nameof(DeviceComputerSystem.Domain), _logger),
                    Manufacturer = device.TryGetValue(nameof(DeviceComputerSystem.Manufacturer), _logger),
                    Model = device.TryGetValue(nameof(DeviceComputerSystem.Model), _logger),
                    Name = device.TryGetValue(nameof(DeviceComputerSystem.Name), _logger),
                    PrimaryOwnerName = device.TryGetValue(nameof(DeviceComputerSystem.PrimaryOwnerName), _logger),
                    TotalPhysicalMemory = device.TryGetValue(nameof(DeviceComputerSystem.TotalPhysicalMemory), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка получить Win32_OperatingSystem
        /// </summary>
        public DeviceOperatingSystem GetDeviceOperatingSystem()
        {
            // Only SerialNumber from this model is used in the device GUID.
            return TryGetDevice<DeviceOperatingSystem>("Win32_OperatingSystem", device =>
            {
                return new DeviceOperatingSystem()
                {
                    OperatingSystem = device.TryGetValue(nameof(DeviceOperatingSystem.OperatingSystem), _logger),
                    Organization = device.TryGetValue(nameof(DeviceOperatingSystem.Organization), _logger),
                    BuildNumber = device.TryGetValue(nameof(DeviceOperatingSystem.BuildNumber), _logger),
                    RegisteredUser = device.TryGetValue(nameof(DeviceOperatingSystem.RegisteredUser), _logger),
                    SerialNumber = device.TryGetValue(nameof(DeviceOperatingSystem.SerialNumber), _logger),
                    Version = device.TryGetValue(nameof(DeviceOperatingSystem.Version), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка получить Win32_DiskDrive
        /// </summary>
        public DeviceDiskDrive GetDeviceDiskDrive()
        {
            // Only the first disk drive returned by WMI is read, so on machines with several disks
            // the serial used in the GUID depends on WMI's enumeration order.
            return TryGetDevice<DeviceDiskDrive>("Win32_DiskDrive", device =>
            {
                return new DeviceDiskDrive()
                {
                    Partitions = device.TryGetValue(nameof(DeviceDiskDrive.Partitions), _logger),
                    DeviceID = device.TryGetValue(nameof(DeviceDiskDrive.DeviceID), _logger),
                    Model = device.TryGetValue(nameof(DeviceDiskDrive.Model), _logger),
                    Size = device.TryGetValue(nameof(DeviceDiskDrive.Size), _logger),
                    Caption = device.TryGetValue(nameof(DeviceDiskDrive.Caption), _logger),
                    SerialNumber = device.TryGetValue(nameof(DeviceDiskDrive.SerialNumber), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка получить Win32_BIOS
        /// </summary>
        public DeviceBIOS GetDeviceBIOS()
        {
            // Only SerialNumber from this model is used in the device GUID.
            return TryGetDevice<DeviceBIOS>("Win32_BIOS", device =>
            {
                return new DeviceBIOS()
                {
                    SMBIOSBIOSVersion = device.TryGetValue(nameof(DeviceBIOS.SMBIOSBIOSVersion), _logger),
                    Manufacturer = device.TryGetValue(nameof(DeviceBIOS.Manufacturer), _logger),
                    Name = device.TryGetValue(nameof(DeviceBIOS.Name), _logger),
                    SerialNumber = device.TryGetValue(nameof(DeviceBIOS.SerialNumber), _logger),
                    Version = device.TryGetValue(nameof(DeviceBIOS.Version), _logger)
                };
            });
        }

        /// <summary>
        /// Попытка проверки доступа к Win32_Process
        /// </summary>
        public bool CheckAccessWin32ProcessInstances()
        {
            try
            {
                var process = new ManagementClass("Win32_Process");
                var instances = process.GetInstances();

                // A null collection and an empty collection are both reported as no access.
                if (instances == null)
                {
                    return false;
                }

                if (instances.Count <= 0)
                {
                    return false;
                }

                return true;
            }
            catch (ManagementException)
            {
                // A ManagementException is treated as denied access and returns false without
                // logging; any other exception is logged first.
                return false;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Попытка получения или создания по умолчанию класса Win32
        /// </summary>
        private TResult TryGetDevice<TResult>(string className, Func<DeviceObject, TResult> func)
            where TResult : class, new()
        {
            try
            {
                // The class name is placed directly into the WQL text; within this class it is
                // always one of the fixed literals passed by the getters.
                var query = $"SELECT * FROM {className}";
                using (var objectSearcher = new ManagementObjectSearcher(query))
                {
                    var objectCollection = objectSearcher.Get();
                    // The using disposes the single instance after mapping, so func must copy
                    // every value out into the result rather than keep the DeviceObject.
                    using (var managementObject = objectCollection.OfType<ManagementObject>().FirstOrDefault())
                    {
                        if (managementObject != null)
                        {
                            var result = func(new DeviceObject()
                            {
                                ManagementObject = managementObject
                            });

                            // Logged at Information level despite the "[Debug]" prefix; {@Device}
                            // makes Serilog destructure the model's properties.
                            _logger.Information("[Debug] Найдено устройство: {@Device}.\n  Для поиска использован запрос: {Query}", result, query);

                            return result;
                        }

                        // Finding no instance is signalled by throwing, so the catch below logs
                        // the query text and takes the same default path as a real WMI failure.
                        throw new Exception($"Query: {query}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
                // The new() constraint lets failures return an empty model whose properties keep
                // their defaults, so the getters never return null.
                return new TResult();
            }
        }
    }
}
