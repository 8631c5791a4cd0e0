// Stands in for the vendor's update packages (DUPs). Every package of the stub catalog is a signed
// copy of this program named <Name>_<ReleaseID>_<componentID>_<version>.exe: run with the
// switches the update engine passes (/s /f [/i] [/l="log"] [/p="password"]), it installs its
// version into the simulated machine (stubs/device): the version of the machine's device with its
// componentID, or Win32_BIOS's SMBIOSBIOSVersion for the BIOS.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Torritix.Stubs.Device;

namespace Torritix.Stubs.Dup
{
    /// <summary>
    /// Exit codes as the engine reads them: 0 installed, 2 installed and a reboot is needed (the
    /// BIOS), 1 failed (no such device on the machine, or a wrong BIOS password).
    /// </summary>
    public static class Program
    {
        private const int SUCCESS = 0;
        private const int ERROR = 1;
        private const int REBOOT_REQUIRED = 2;

        public static int Main(string[] args)
        {
            // The device stand-in's assemblies are resources of the package.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, eventArgs) =>
            {
                using (Stream stream = typeof(Program).Assembly.GetManifestResourceStream(new AssemblyName(eventArgs.Name).Name + ".dll"))
                using (var bytes = new MemoryStream())
                {
                    stream?.CopyTo(bytes);
                    return stream == null ? null : Assembly.Load(bytes.ToArray());
                }
            };
            string log = Switch(args, "/l=");
            string name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            string[] parts = name.Split('_');
            int exitCode;
            string message;
            try
            {
                exitCode = Install(parts[parts.Length - 2], parts[parts.Length - 1], Switch(args, "/p="), out message);
            }
            catch (Exception exception) // also a name that does not say what the package installs
            {
                exitCode = ERROR;
                message = exception.Message;
            }

            if (!string.IsNullOrEmpty(log))
            {
                File.AppendAllText(log, $"{DateTime.Now:s} {name} {string.Join(" ", args.Where(arg => !arg.StartsWith("/p=", StringComparison.OrdinalIgnoreCase)))}{Environment.NewLine}{message}{Environment.NewLine}Exit code = {exitCode}{Environment.NewLine}");
            }
            Console.WriteLine(message);
            return exitCode;
        }

        private static int Install(string componentId, string version, string password, out string message)
        {
            string path = SimulatedDevice.FilePath;
            XDocument machine = XDocument.Load(path);
            XElement device = machine.Root.Element("Devices").Elements("Device").FirstOrDefault(item => (string)item.Attribute("componentID") == componentId);
            if (device == null)
            {
                message = $"This package does not apply: the machine has no device {componentId}";
                return ERROR;
            }

            bool isBios = (string)device.Attribute("componentType") == "BIOS";
            if (isBios)
            {
                XElement bios = machine.Root.Element("Win32_BIOS");
                string biosPassword = (string)bios.Attribute("Password");
                if (!string.IsNullOrEmpty(biosPassword) && biosPassword != password)
                {
                    message = "The BIOS password is not correct";
                    return ERROR;
                }
                bios.SetAttributeValue("SMBIOSBIOSVersion", version);
            }
            else
            {
                device.SetAttributeValue("version", version);
            }
            machine.Save(path);
            message = $"Installed {version} for '{(string)device.Attribute("display")}'" + (isBios ? "; a reboot completes the update" : string.Empty);
            return isBios ? REBOOT_REQUIRED : SUCCESS;
        }

        /// <summary>
        /// The value of a switch such as /l="C:\log.txt" (quotes removed), null when not given.
        /// </summary>
        private static string Switch(string[] args, string prefix)
        {
            return args.Where(arg => arg.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).Select(arg => arg.Substring(prefix.Length).Trim('"')).FirstOrDefault();
        }
    }
}
