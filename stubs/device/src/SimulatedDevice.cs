// Stands in for the device: the Torritix computer that Windows describes through WMI (and
// kernel32's power status). FrameworkCore's WMI wrappers load this class by name when they do not
// run on Windows (ManagementProvider). It reads one simulated machine from an XML file: the file
// named by the environment variable TORRITIX_DEVICE_FILE, else the machine's own copy at
// /usr/share/Torritix/SimulatedDevice/Machine.xml (made from stubs/device/Machine.xml when it is
// missing; delete it to start afresh). Reboots, restore points and BitLocker suspensions are
// recorded in the file, never performed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.WMI;

namespace Torritix.Stubs.Device
{
    /// <summary>
    /// Each element of the machine file is one instance of the WMI class it is named after, its
    /// attributes the instance's properties. Every query reads the file again.
    /// </summary>
    public sealed class SimulatedDevice : IManagementProvider
    {
        public const string FileVariable = "TORRITIX_DEVICE_FILE";

        public static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable(FileVariable);
                if (path == null)
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "SimulatedDevice", "Machine.xml");
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        File.Copy(typeof(SimulatedDevice).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(attribute => attribute.Key == "MachineFile").Value, path);
                    }
                }
                return path;
            }
        }

        public IEnumerable<IManagementInstance> GetInstances(string scope, string className)
        {
            return XDocument.Load(FilePath).Root.Elements(className).Select((element, index) => new Instance(element, index)).ToList();
        }

        public IManagementInstance GetClass(string scope, string className)
        {
            return new Instance(new XElement(className), -1);
        }

        private sealed class Instance : IManagementInstance
        {
            private readonly XElement _Element;
            private readonly int _Index;

            public Instance(XElement element, int index)
            {
                _Element = element;
                _Index = index;
            }

            public object this[string propertyName]
            {
                get { return (string)_Element.Attribute(propertyName); }
            }

            /// <summary>
            /// A Get.../Is... method answers from the instance's properties (GetProtectionStatus
            /// gives ProtectionStatus); the methods that change the machine are recorded in the
            /// file's Log.
            /// </summary>
            public IDictionary<string, object> InvokeMethod(string methodName, IDictionary<string, object> inParameters)
            {
                string className = _Element.Name.LocalName;
                Action<XDocument> change;
                switch (className + "." + methodName)
                {
                    case "Win32_OperatingSystem.Reboot":
                        change = Reboot;
                        break;
                    case "Win32_EncryptableVolume.DisableKeyProtectors":
                        change = machine => Suspend(machine.Root.Elements(className).ElementAt(_Index), (uint)inParameters["DisableCount"]);
                        break;
                    case "SystemRestore.CreateRestorePoint":
                        change = machine => { };
                        break;
                    default:
                        if (!methodName.StartsWith("Get") && !methodName.StartsWith("Is"))
                        {
                            throw new NotSupportedException($"The device stand-in does not simulate {className}.{methodName}");
                        }
                        Dictionary<string, object> answer = _Element.Attributes().ToDictionary(attribute => attribute.Name.LocalName, attribute => (object)attribute.Value);
                        answer["ReturnValue"] = 0u;
                        return answer;
                }

                XDocument changed = XDocument.Load(FilePath);
                change(changed);
                changed.Root.Element("Log").Add(new XElement(methodName,
                    new XAttribute("Time", DateTime.Now.ToString("o")),
                    _Element.Attribute("DeviceID"),
                    inParameters.Select(parameter => new XAttribute(parameter.Key, parameter.Value))));
                changed.Save(FilePath);
                return new Dictionary<string, object> { ["ReturnValue"] = 0u };
            }

            /// <summary>
            /// The machine comes back up now; suspended BitLocker protection resumes once its
            /// reboots have passed.
            /// </summary>
            private static void Reboot(XDocument machine)
            {
                machine.Root.Element("Win32_OperatingSystem").SetAttributeValue("LastBootUpTime", DateTime.UtcNow.ToString("yyyyMMddHHmmss.ffffff", CultureInfo.InvariantCulture) + "+000");
                foreach (XElement volume in machine.Root.Elements("Win32_EncryptableVolume").Where(volume => (int?)volume.Attribute("DisableCount") > 0))
                {
                    int left = (int)volume.Attribute("DisableCount") - 1;
                    volume.SetAttributeValue("DisableCount", left == 0 ? null : (object)left);
                    if (left == 0)
                    {
                        volume.SetAttributeValue("ProtectionStatus", 1);
                    }
                }
            }

            /// <summary>
            /// Protection is off until disableCount reboots have passed (0: until resumed).
            /// </summary>
            private static void Suspend(XElement volume, uint disableCount)
            {
                volume.SetAttributeValue("ProtectionStatus", 0);
                volume.SetAttributeValue("DisableCount", disableCount);
            }
        }
    }
}
