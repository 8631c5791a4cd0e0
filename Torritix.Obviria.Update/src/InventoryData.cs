/*
 * Result wrapper for a single Inventory object. The parameterless constructor leaves it null; only
 * construction or a derived type can set it.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "InventoryData")]
    public class InventoryData : OperationResult
    {
        [DataMember(Name = "Inventory")]
        public Inventory Inventory { get; protected set; }

        public InventoryData()
        {
        }

        public InventoryData(Inventory inventory)
        {
            this.Inventory = inventory;
        }
    }
}
