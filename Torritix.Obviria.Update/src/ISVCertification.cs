/*
 * Serializable record of one ISV name and the list of its products. The parameterless constructor
 * leaves both null.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract(Name = "ISVCertification")]
    public class ISVCertification
    {
        /// <summary>
        /// ISV Name
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; protected set; }

        /// <summary>
        /// ISV products supported by platform
        /// </summary>
        [DataMember(Name = "Products")]
        public List<ISVProduct> Products { get; protected set; }

        public ISVCertification()
        {
        }

        /// <summary>
        /// Keeps the caller's list reference rather than copying it.
        /// </summary>
        public ISVCertification(string name, List<ISVProduct> products)
        {
            Name = name;
            Products = products;
        }
    }
}
