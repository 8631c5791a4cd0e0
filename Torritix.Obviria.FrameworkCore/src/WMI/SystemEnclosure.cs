/*
 * Lists the machine's Win32_SystemEnclosure instances as wrappers that read the chassis type
 * numbers from their kept WMI instance on each access.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_SystemEnclosure: the chassis types (Win32 ChassisTypes numbers).
    /// </summary>
    public class SystemEnclosure : WmiObject
    {
        private const string _Scope = @"root\CIMV2";
        private const string _ClassName = "Win32_SystemEnclosure";

        private SystemEnclosure(IManagementInstance instance) : base(_Scope, _ClassName, instance) { }

        public static IEnumerable<SystemEnclosure> GetInstances()
        {
            return Query(_Scope, _ClassName).Select(instance => new SystemEnclosure(instance)).ToList();
        }

        /// <summary>
        /// An array comes back as is, or, when given as comma-separated text, is split and each
        /// item converted to ushort; unset reads as null.
        /// </summary>
        public ushort[] ChassisTypes => Get<ushort[]>();
    }
}
