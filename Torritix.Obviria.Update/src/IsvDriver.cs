/*
 * Name and version of one ISV driver, held in explicit backing fields. The data contract
 * serializes the Name and Version properties. The two-argument constructor writes the fields
 * directly, bypassing the protected setters. Unlike most types here it has no Serializable
 * attribute.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;

    [DataContract(Name = "IsvDriver")]
    public class IsvDriver
    {
        private string nameField;

        private string versionField;

        [DataMember(Name = "Name")]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            protected set
            {
                this.nameField = value;
            }
        }

        [DataMember(Name = "Version")]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            protected set
            {
                this.versionField = value;
            }
        }

        public IsvDriver()
        {
        }

        public IsvDriver(string name, string version)
        {
            this.nameField = name;
            this.versionField = version;
        }
    }
}
