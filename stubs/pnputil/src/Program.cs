// Stands in for Windows' pnputil.exe, as the driver restore runs it in a driver folder:
// pnputil.exe /add-driver <*.inf> [/subdirs] [/install]. Each INF's DriverVer version is
// installed on the simulated machine's devices (stubs/device) whose PCI IDs its hardware IDs name
// (PCI\VEN_vvvv&DEV_dddd[&SUBSYS_ssssvvvv]); an INF that names no device of the machine is only added.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Torritix.Stubs.Device;

namespace Torritix.Stubs.PnpUtil
{
    /// <summary>
    /// Exit codes: 0 every package added, 1 a package could not be read, 87 wrong arguments.
    /// </summary>
    public static class Program
    {
        private static readonly Regex _HardwareId = new Regex(@"PCI\\VEN_([0-9A-F]{4})&DEV_([0-9A-F]{4})(?:&SUBSYS_([0-9A-F]{4})([0-9A-F]{4}))?", RegexOptions.IgnoreCase);
        private static readonly Regex _DriverVer = new Regex(@"^\s*DriverVer\s*=\s*[^,]*,\s*([0-9.]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public static int Main(string[] args)
        {
            if (args.Length < 2 || !args[0].Equals("/add-driver", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("Usage: pnputil /add-driver <*.inf> [/subdirs] [/install]");
                return 87;
            }

            bool subdirs = args.Any(arg => arg.Equals("/subdirs", StringComparison.OrdinalIgnoreCase));
            bool install = args.Any(arg => arg.Equals("/install", StringComparison.OrdinalIgnoreCase));
            string folder = Path.GetDirectoryName(Path.GetFullPath(args[1]));
            string[] infs = Directory.GetFiles(folder, Path.GetFileName(args[1]), subdirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            XDocument machine = XDocument.Load(SimulatedDevice.FilePath);
            int added = 0;
            foreach (string inf in infs)
            {
                Console.WriteLine($"Adding driver package:  {Path.GetFileName(inf)}");
                string text = File.ReadAllText(inf);
                Match version = _DriverVer.Match(text);
                if (!version.Success)
                {
                    Console.WriteLine("Failed to add driver package: the INF has no DriverVer.");
                    continue;
                }
                added++;
                Console.WriteLine("Driver package added successfully.");
                var devices = _HardwareId.Matches(text).Cast<Match>()
                    .SelectMany(id => machine.Root.Element("Devices").Elements("Device").Where(device => Is(device, "vendorID", id.Groups[1]) && Is(device, "deviceID", id.Groups[2]) && Is(device, "subDeviceID", id.Groups[3]) && Is(device, "subVendorID", id.Groups[4])))
                    .Distinct().ToList();
                if (install && devices.Count > 0)
                {
                    devices.ForEach(device => device.SetAttributeValue("version", version.Groups[1].Value));
                    Console.WriteLine($"Driver package installed on matching devices: {string.Join(", ", devices.Select(device => (string)device.Attribute("display")))} ({version.Groups[1].Value}).");
                }
            }
            machine.Save(SimulatedDevice.FilePath);
            Console.WriteLine();
            Console.WriteLine($"Total driver packages:  {infs.Length}");
            Console.WriteLine($"Added driver packages:  {added}");
            return added == infs.Length ? 0 : 1;
        }

        /// <summary>
        /// A part of the hardware ID that it leaves out matches any value.
        /// </summary>
        private static bool Is(XElement device, string attribute, Group value)
        {
            return !value.Success || string.Equals((string)device.Attribute(attribute), value.Value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
