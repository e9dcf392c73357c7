/*
 * Wraps a WMI ManagementObject so hardware properties can be read as strings, turning read
 * failures into logged warnings.
 */
using Serilog;
using System;
using System.Management;

namespace Terminal.Sdk.Models
{
    public class DeviceObject
    {
        public ManagementObject ManagementObject { get; set; }

        public string TryGetValue(string key, ILogger logger)
        {
            try
            {
                // A property whose value is null yields null, while any exception, including an
                // unset ManagementObject, is logged and yields an empty string.
                return ManagementObject[key]?.ToString();
            }
            catch (Exception ex)
            {
                logger.Warning("[DeviceObject] {Message}. Key:{Key}", ex.Message, key);
                return string.Empty;
            }
        }
    }
}
