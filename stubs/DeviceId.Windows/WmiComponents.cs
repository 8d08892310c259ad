// Stand-in for DeviceId.Windows.Wmi (hardware identifiers read through WMI): the processor id, the
// motherboard serial number and the serial number of the disk that holds the system drive.
using System;
using System.IO;
using System.Linq;
using System.Management;
using DeviceId.Components;

namespace DeviceId
{
    public static class WmiWindowsDeviceIdBuilderExtensions
    {
        public static WindowsDeviceIdBuilder AddProcessorId(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("ProcessorId", new DeviceIdComponent(() =>
                Query("SELECT ProcessorId FROM Win32_Processor", "ProcessorId")));
        }

        public static WindowsDeviceIdBuilder AddMotherboardSerialNumber(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("MotherboardSerialNumber", new DeviceIdComponent(() =>
                Query("SELECT SerialNumber FROM Win32_BaseBoard", "SerialNumber")));
        }

        public static WindowsDeviceIdBuilder AddSystemDriveSerialNumber(this WindowsDeviceIdBuilder builder)
        {
            return builder.AddComponent("SystemDriveSerialNumber", new DeviceIdComponent(SystemDriveSerialNumber));
        }

        // The values of one property over all instances that a query returns, joined by commas.
        private static string Query(string query, string property)
        {
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                // Values keep the order WMI returns them in, no usable value gives an empty
                // string, and a WMI error is not caught here but leaves through the component.
                var values = results.Cast<ManagementObject>()
                    .Select(mo => mo[property]?.ToString()?.Trim())
                    .Where(value => !string.IsNullOrEmpty(value))
                    .ToList();
                return string.Join(",", values);
            }
        }

        // System drive (e.g. "C:") -> its partition -> the physical disk holding it -> that disk's serial.
        private static string SystemDriveSerialNumber()
        {
            string drive = Path.GetPathRoot(Environment.SystemDirectory).TrimEnd('\\');

            foreach (var partition in Associators($"Win32_LogicalDisk.DeviceID='{drive}'", "Win32_LogicalDiskToPartition"))
            {
                string partitionId = partition["DeviceID"]?.ToString();
                foreach (var disk in Associators($"Win32_DiskPartition.DeviceID='{partitionId}'", "Win32_DiskDriveToDiskPartition"))
                {
                    string serial = disk["SerialNumber"]?.ToString()?.Trim();
                    if (!string.IsNullOrEmpty(serial))
                        return serial;
                }
            }

            return null;
        }

        private static ManagementObject[] Associators(string objectPath, string assocClass)
        {
            var query = $"ASSOCIATORS OF {{{objectPath}}} WHERE AssocClass = {assocClass}";
            using (var searcher = new ManagementObjectSearcher(query))
            using (var results = searcher.Get())
            {
                return results.Cast<ManagementObject>().ToArray();
            }
        }
    }
}
