// Stands in for the vendor's inventory collector InvColPC.exe: writes the inventory of the
// simulated machine (the device stand-in's file, stubs/device) in the SVMInventory format that the
// update engine's ScanInventory reads. Usage: InvColPC.exe -outc=<inventory file>
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Torritix.Stubs.Device;

// The version that the updater (Update/) compares with the catalog's InventoryComponent.
[assembly: System.Reflection.AssemblyVersion("1.0.0.0")]

namespace Torritix.Stubs.InvColPC
{
    /// <summary>
    /// Maps the machine file to the inventory: Win32_ComputerSystem's SKU is the system ID,
    /// Win32_OperatingSystem gives the OS, each Devices/Device becomes a Device with one
    /// Application holding its installed version (the BIOS's is Win32_BIOS's SMBIOSBIOSVersion).
    /// </summary>
    public static class Program
    {
        private const string OutputSwitch = "-outc=";

        public static int Main(string[] args)
        {
            var output = args.Where(arg => arg.StartsWith(OutputSwitch, StringComparison.OrdinalIgnoreCase)).Select(arg => arg.Substring(OutputSwitch.Length).Trim('"')).FirstOrDefault();
            if (string.IsNullOrEmpty(output))
            {
                Console.Error.WriteLine("Usage: InvColPC.exe -outc=<inventory file>");
                return 1;
            }

            try
            {
                CreateInventory(XDocument.Load(SimulatedDevice.FilePath).Root).Save(output);
                return 0;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine($"Inventory not collected: {exception.Message}");
                return 1;
            }
        }

        private static XDocument CreateInventory(XElement machine)
        {
            var computerSystem = machine.Element("Win32_ComputerSystem");
            var operatingSystem = machine.Element("Win32_OperatingSystem");
            var biosVersion = (string)machine.Element("Win32_BIOS")?.Attribute("SMBIOSBIOSVersion");
            var version = ((string)operatingSystem.Attribute("Version")).Split('.');

            return new XDocument(new XElement("SVMInventory",
                new XAttribute("timeStamp", DateTime.Now.ToString("s", CultureInfo.InvariantCulture)),
                new XElement("System", new XAttribute("systemID", (string)computerSystem.Attribute("SystemSKUNumber"))),
                new XElement("OperatingSystem",
                    new XAttribute("osVendor", ((string)operatingSystem.Attribute("Manufacturer")).Split(' ')[0]),
                    new XAttribute("osArch", ((string)operatingSystem.Attribute("OSArchitecture")).Contains("64") ? "x64" : "x86"),
                    new XAttribute("majorVersion", version[0]),
                    new XAttribute("minorVersion", version.Length > 1 ? version[1] : "0"),
                    new XAttribute("spMajorVersion", (string)operatingSystem.Attribute("ServicePackMajorVersion") ?? "0"),
                    new XAttribute("spMinorVersion", (string)operatingSystem.Attribute("ServicePackMinorVersion") ?? "0"),
                    new XAttribute("buildNumber", (string)operatingSystem.Attribute("BuildNumber"))),
                machine.Element("Devices").Elements("Device").Select(device => CreateDevice(device, biosVersion))));
        }

        private static XElement CreateDevice(XElement device, string biosVersion)
        {
            var componentType = (string)device.Attribute("componentType");
            var version = componentType == "BIOS" ? biosVersion : (string)device.Attribute("version");
            return new XElement("Device",
                new[] { "componentID", "vendorID", "deviceID", "subVendorID", "subDeviceID", "display" }
                    .Where(name => device.Attribute(name) != null)
                    .Select(name => new XAttribute(name, (string)device.Attribute(name))),
                new XElement("Application",
                    new XAttribute("componentType", componentType),
                    new XAttribute("version", version ?? string.Empty),
                    new XAttribute("packageVersion", (string)device.Attribute("packageVersion") ?? string.Empty),
                    new XAttribute("display", (string)device.Attribute("display"))));
        }
    }
}
