/*
 * Lists the machine's Win32_ComputerSystem instances as wrappers that read maker, model and
 * chassis SKU from their kept WMI instance on each access.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_ComputerSystem: the machine's maker and model.
    /// </summary>
    public class ComputerSystem : WmiObject
    {
        private const string _Scope = @"root\CIMV2";
        private const string _ClassName = "Win32_ComputerSystem";

        private ComputerSystem(IManagementInstance instance) : base(_Scope, _ClassName, instance) { }

        public static IEnumerable<ComputerSystem> GetInstances()
        {
            return Query(_Scope, _ClassName).Select(instance => new ComputerSystem(instance)).ToList();
        }

        /// <summary>
        /// Get receives this property's own name through CallerMemberName, so renaming it changes
        /// which WMI property is read; unset reads as null.
        /// </summary>
        public string Manufacturer => Get<string>();
        public string Model => Get<string>();
        public string ChassisSKUNumber => Get<string>();
    }
}
