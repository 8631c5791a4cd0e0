/*
 * Pairs an inventoried device's component id and name with its driver, the update packages that
 * apply to it and the ISV's names. It defines value equality so separately built copies compare
 * equal. Equals compares the id, the name and the Updates sequence; GetHashCode uses only the id
 * and name, which equal devices always share.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Linq;
    using System.Runtime.Serialization;

    using Torritix.Obviria.FrameworkCore;

    /// <summary>
    /// An inventoried device with the ISV-certified packages that apply to it. Two devices are
    /// equal when their component ids, names and packages are, so a device sent back by a client
    /// equals the service's own.
    /// </summary>
    [Serializable]
    [DataContract(Name = "IsvDevice")]
    public class IsvDevice
    {
        [DataMember(Name = "ComponentId")]
        public uint ComponentId { get; protected set; }

        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        [DataMember(Name = "Driver")]
        public IsvDriver Driver { get; protected set; }

        [DataMember(Name = "Updates")]
        public TorritixUpdatePackageInfo[] Updates { get; protected set; }

        [DataMember(Name = "IsvName")]
        public string IsvName { get; protected set; }

        [DataMember(Name = "IsvProductName")]
        public string IsvProductName { get; protected set; }

        public IsvDevice(uint componentId, string name, IsvDriver driver, TorritixUpdatePackageInfo[] updates, string isvName, string isvProductName)
        {
            this.ComponentId = componentId;
            this.Name = name;
            this.Driver = driver;
            this.Updates = updates;
            this.IsvName = isvName;
            this.IsvProductName = isvProductName;
        }

        /// <summary>
        /// Leaving Updates out of the hash keeps it consistent with Equals. Devices that differ
        /// only in their packages share a hash and are told apart by Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ObjectEx.CombineHashCode(this.ComponentId, this.Name);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            IsvDevice rhs = obj as IsvDevice;

            // Driver, IsvName and IsvProductName are not compared. A null Updates counts as empty,
            // so null and a zero-length array are equal. Packages compare in order through their
            // own Equals, so [A, B] and [B, A] differ.
            return rhs != null
                && rhs.ComponentId == this.ComponentId
                && rhs.Name == this.Name
                && (rhs.Updates ?? new TorritixUpdatePackageInfo[0]).SequenceEqual(this.Updates ?? new TorritixUpdatePackageInfo[0]);
        }
    }
}
