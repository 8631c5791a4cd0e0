namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A device locked to its ISV-certified driver: the device's component id and description.
    /// </summary>
    [Serializable]
    [DataContract(Name = "ISVComponent")]
    public class ISVComponent
    {
        [DataMember(Name = "Id")]
        public string Id { get; protected set; }

        [DataMember(Name = "Description")]
        public string Description { get; protected set; }

        public ISVComponent(string id, string description)
        {
            this.Id = id;
            this.Description = description;
        }
    }
}
