/*
 * Creates a restore point by calling the static CreateRestorePoint method on the SystemRestore
 * class in root\default, passing the description and the two enum values as numbers, and reports
 * whether the result code read 0.
 */
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// SystemRestore (root\default): creates restore points.
    /// </summary>
    public static class SystemRestore
    {
        public enum SystemRestoreEventType
        {
            BeginSystemChange = 100,
            EndSystemChange = 101
        }

        public enum SystemRestorePointType
        {
            DeviceDriverInstall = 10
        }

        /// <summary>
        /// True when WMI reports success (0).
        /// </summary>
        public static bool CreateRestorePoint(string description, SystemRestoreEventType eventType, SystemRestorePointType pointType)
        {
            // Enum values are cast to uint so the WMI parameters receive plain numbers, not enum
            // objects.
            var parameters = new Dictionary<string, object>
            {
                ["Description"] = description,
                ["EventType"] = (uint)eventType,
                ["RestorePointType"] = (uint)pointType
            };
            IDictionary<string, object> result = ManagementProvider.Current.GetClass(@"root\default", "SystemRestore").InvokeMethod("CreateRestorePoint", parameters);
            return WmiObject.Out<uint>(result, "ReturnValue") == 0;
        }
    }
}
