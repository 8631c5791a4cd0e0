/*
 * Reports the outcome of a driver install for one named device as three independent flags. The
 * flags say whether the install finished, whether the driver ended up installed, and whether a
 * reboot is needed.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "DriverInstallResult")]
    public class DriverInstallResult
    {
        [DataMember(Name = "DeviceName")]
        public string DeviceName { get; protected set; }

        [DataMember(Name = "IsCompleted")]
        public bool IsCompleted { get; protected set; }

        [DataMember(Name = "IsInstalled")]
        public bool IsInstalled { get; protected set; }

        [DataMember(Name = "IsRebootRequired")]
        public bool IsRebootRequired { get; protected set; }

        /// <summary>
        /// Leaves the name null and every flag false.
        /// </summary>
        public DriverInstallResult()
        {
        }

        public DriverInstallResult(string deviceName, bool isCompleted, bool isInstalled, bool isRebootRequired)
        {
            this.DeviceName = deviceName;
            this.IsCompleted = isCompleted;
            this.IsInstalled = isInstalled;
            this.IsRebootRequired = isRebootRequired;
        }
    }
}
