/*
 * Static application settings, filled when the class first initializes. It reads keys and backup
 * API endpoints from the app settings and derives a device id from hardware identifiers. It also
 * describes the operating system for the server and gives the app's base and Services directories.
 */
using System;
using System.Security.Cryptography;
using Flurl;
using Flurl.Http.Configuration;
using CalmeRel.Models.API;
using Microsoft.Win32;
using OSVersionExtension;
using DeviceId;
using DeviceId.Encoders;
using DeviceId.Formatters;
using System.Collections.Generic;
using CalmeRel.Models;
using CalmeRel.Properties;
using System.Linq;

namespace CalmeRel.Libraries
{
    public class Config
    {
        public static String SpreadsheetKey = Settings.Default.SpreadsheetKey;
        public static String ApiKey = Settings.Default.ApiKey;

        // The application settings, not code, point the client at its servers.
        public static List<ApiEndpoint> BackupApiEndpoints = Settings.Default.BackupApiEndpoints
            .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(url => new ApiEndpoint(url.Trim()))
            .ToList();

        public static Guid DeviceId { get; }

        static Config()
        {
            try
            {
                // Combines the processor id, motherboard serial and system drive serial, hashes
                // them with MD5 and hex-encodes the result. MD5's 16 bytes give 32 hex digits,
                // which Guid.Parse accepts as a Guid without dashes.
                var deviceId = new DeviceIdBuilder()
                              .OnWindows(windows => windows
                                  .AddProcessorId()
                        .AddMotherboardSerialNumber()
                        .AddSystemDriveSerialNumber())
                        .UseFormatter(new HashDeviceIdFormatter(() => MD5.Create(), new HexByteArrayEncoder()))
                              .ToString();
                DeviceId = Guid.Parse(deviceId);
            }
            catch
            {
                // Any failure, in the hardware queries or in parsing, leaves Guid.Empty, which
                // ApiController then sends as the device id.
                DeviceId = Guid.Empty;
            }
        }

        public static string GetOperatingSystemInfo()
        {
            OSVersionExtension.OperatingSystem os = OSVersion.GetOperatingSystem();
            string bitnessDesc = OSVersion.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            OSVersionExt.VersionInfo v = OSVersion.GetOSVersion();
            var osVersionDesc = string.Format("{0}.{1}.{2}", v.Version.Major, v.Version.Minor, v.Version.Build);
            // Yields the OS name, its bitness and a dotted version, in the form "<os> 64-bit
            // <major>.<minor>.<build>".
            return string.Format("{0} {1} {2}", os.ToString(), bitnessDesc, osVersionDesc);
        }

        public static String WorkingDirectory { get => AppDomain.CurrentDomain.BaseDirectory; }
        /// <summary>
        /// A Services folder under the application's base directory.
        /// </summary>
        public static String ServicesDirectory { get => System.IO.Path.Combine(WorkingDirectory, "Services"); }
    }
}
