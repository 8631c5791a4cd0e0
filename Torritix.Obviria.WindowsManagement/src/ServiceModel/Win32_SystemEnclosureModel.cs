/*
 * Data contract for one system enclosure, with its chassis types given as named enum values;
 * Win32_SystemEnclosure.Get builds one per enclosure.
 */
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    [DataContract]
    public class Win32_SystemEnclosureModel
    {
        /// <summary>
        /// Win32 ChassisTypes numbers.
        /// </summary>
        public enum ChassisTypesValues
        {
            Other = 1,
            Unknown = 2,
            Desktop = 3,
            Low_Profile_Desktop = 4,
            Mini_Tower = 6,
            Tower = 7,
            Portable = 8,
            Laptop = 9,
            Notebook = 10,
            All_in_One = 13,
            Tablet = 30,
            Convertible = 31,
            Detachable = 32,
            Mini_PC = 35
        }

        /// <summary>
        /// An enclosure may report several types, hence the array; numbers missing from
        /// ChassisTypesValues, such as 5 or 11, never reach it.
        /// </summary>
        [DataMember] public ChassisTypesValues[] ChassisTypes { get; set; }
    }
}
