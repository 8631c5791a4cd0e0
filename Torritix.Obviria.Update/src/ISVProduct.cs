/*
 * Identifies one ISV product by numeric ID and name, together with an AllVersions flag and a
 * version string.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ISVProduct")]
    public class ISVProduct
    {
        [DataMember(Name = "ProductID")]
        public uint ProductID { get; protected set; }

        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        /// <summary>
        /// Unlike the other members, the setter is private, so a derived class cannot change it
        /// after construction.
        /// </summary>
        [DataMember(Name = "AllVersions")]
        public bool AllVersions { get; private set; }

        [DataMember(Name = "Version")]
        public string Version { get; protected set; }

        public ISVProduct()
        {
        }

        /// <summary>
        /// Version defaults to an empty string, not null, when omitted.
        /// </summary>
        public ISVProduct(uint productID, string name, bool allVersions, string version = "")
        {
            ProductID = productID;
            Name = name;
            AllVersions = allVersions;
            Version = version;
        }
    }
}
