/*
 * For each registered driver, runs devcon drivernodes on its hardware ID and parses the listed
 * nodes. It then installs or updates the driver from its INF in the services folder. Drivers are
 * handled one at a time: each tool run goes on a thread-pool thread and is awaited before the
 * next.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CalmeRel.Drivers;
using CalmeRel.Libraries;
using CalmeRel.Models;

namespace CalmeRel.Services
{
    /// <summary>
    /// Keeps the network drivers the services need installed, through the driver tool (devcon) of
    /// the services folder: a driver with no node on the system is installed, one whose newest
    /// node is older than the wanted version is updated.
    /// </summary>
    public class DriverManagerService : IDriverManagerService
    {
        private static string DriverToolFileName => Path.Combine(Config.ServicesDirectory, "devcon.exe");

        private readonly IEnumerable<IDriverInfo> _drivers;

        public DriverManagerService(IEnumerable<IDriverInfo> drivers)
        {
            _drivers = drivers;
        }

        public async Task InstallAllDriversAsync()
        {
            foreach (var info in _drivers)
            {
                // Only Nodes is read from this Driver; the listing is parsed into one DriverNode
                // per node block.
                var driver = new Driver { Name = info.Name, Info = info, Nodes = ParseDriverNodes(await RunDriverToolAsync($"drivernodes {info.HardwareId}")) };
                var infFile = Path.Combine(Config.ServicesDirectory, info.InfFile);

                // Max takes the newest node, so an older leftover node alone triggers nothing:
                // nodes 1.0 and 2.1 against a wanted 2.2 update, but against 2.0 they don't. Max
                // skips null versions; if all are null it returns null, which Version's < puts
                // below any version, so an update runs.
                if (!driver.Nodes.Any())
                    await RunDriverToolAsync($"install \"{infFile}\" {info.HardwareId}");
                else if (driver.Nodes.Max(node => node.DriverVersion) < info.Version)
                    await RunDriverToolAsync($"update \"{infFile}\" {info.HardwareId}");
            }
        }

        /// <summary>
        /// Reads the "Driver node #n:" blocks of devcon's drivernodes listing, whose lines have the
        /// form "Inf file is C:\Windows\INF\oem1.inf".
        /// </summary>
        private static List<DriverNode> ParseDriverNodes(string listing)
        {
            var nodes = new List<DriverNode>();
            DriverNode node = null;
            foreach (var rawLine in listing.Split('\n'))
            {
                // Trim also drops the \r that splitting on \n leaves.
                var line = rawLine.Trim();
                // Lines before the first header belong to no node and are skipped.
                if (line.StartsWith("Driver node #"))
                {
                    node = new DriverNode();
                    nodes.Add(node);
                    continue;
                }
                if (node == null)
                    continue;

                string Value(string prefix) => line.StartsWith(prefix) ? line.Substring(prefix.Length).Trim() : null;
                // ??= keeps the first matching line's value; a field with no line stays null.
                node.InfFile ??= Value("Inf file is");
                node.InfSection ??= Value("Inf section is");
                node.DriverDescription ??= Value("Driver description is");
                node.ManufacturerName ??= Value("Manufacturer name is");
                node.ProviderName ??= Value("Provider name is");
                node.DriverDate ??= Value("Driver date is");
                node.DriverNodeRank ??= Value("Driver node rank is");
                node.DriverNodeFlags ??= Value("Driver node flags are");
                if (Value("Driver version is") is string version && Version.TryParse(version, out var parsed))
                    node.DriverVersion = parsed;
            }
            return nodes;
        }

        private static Task<string> RunDriverToolAsync(string arguments)
        {
            return Task.Run(() =>
            {
                using var process = Process.Start(new ProcessStartInfo
                {
                    FileName = DriverToolFileName,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                });
                // Output is read to its end before WaitForExit, so a full output pipe can't leave
                // the tool blocked while this waits.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            });
        }
    }
}
