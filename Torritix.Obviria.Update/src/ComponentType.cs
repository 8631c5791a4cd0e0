/*
 * Pairs a component type code with its display name, with fixed instances for five known types.
 * Equals, both operators and GetHashCode look only at the ComponentTypeValue, so two instances
 * with the code "DRVR" are equal even if one has another name. The name affects only ToString and
 * what is serialized beside the code.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Type of a package: the catalog's code and its display name. Two types are equal when their
    /// codes are, whatever their display names.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ComponentType")]
    public struct ComponentType
    {
        public static readonly ComponentType Application = new ComponentType(new ComponentTypeValue("APAC"), "Application");
        public static readonly ComponentType Bios = new ComponentType(new ComponentTypeValue("BIOS"), "BIOS");
        public static readonly ComponentType Driver = new ComponentType(new ComponentTypeValue("DRVR"), "Driver");
        public static readonly ComponentType Firmware = new ComponentType(new ComponentTypeValue("FRMW"), "Firmware");
        public static readonly ComponentType Utility = new ComponentType(new ComponentTypeValue("UTIL"), "Utility");

        /// <summary>
        /// The data contract serializer fills this without running the constructor; in
        /// default(ComponentType) it wraps a null code.
        /// </summary>
        [DataMember(Name = "Value")]
        private ComponentTypeValue _Value;

        [DataMember(Name = "Name")]
        private string _Name;

        public ComponentTypeValue Value
        {
            get { return _Value; }
        }

        public string Name
        {
            get { return _Name; }
        }

        private ComponentType(ComponentTypeValue value, string name)
        {
            _Value = value;
            _Name = name;
        }

        public static ComponentType Create(ComponentTypeValue value, string name)
        {
            return new ComponentType(value, name);
        }

        public override int GetHashCode()
        {
            return _Value.GetHashCode();
        }

        /// <summary>
        /// The nullable cast gives false for null or any other type; two default(ComponentType)
        /// values are equal, since both codes are null.
        /// </summary>
        public override bool Equals(object obj)
        {
            ComponentType? value = obj as ComponentType?;

            return value.HasValue
                && _Value == value.Value._Value;
        }

        public override string ToString()
        {
            return _Name;
        }

        /// <summary>
        /// Both operators forward to Equals, so they follow the same code-only rule.
        /// </summary>
        public static bool operator ==(ComponentType left, ComponentType right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ComponentType left, ComponentType right)
        {
            return !left.Equals(right);
        }
    }
}
