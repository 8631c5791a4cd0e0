namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Where a package stands in the catalog's dependency tree, by package identifier.
    /// </summary>
    [Serializable]
    [DataContract(Name = "UpdateDependency")]
    public class UpdateDependency
    {
        /// <summary>
        /// The packages this one needs installed first.
        /// </summary>
        [DataMember(Name = "Requires")]
        public List<Guid> Requires { get; protected set; }

        /// <summary>
        /// The packages that need this one.
        /// </summary>
        [DataMember(Name = "RequiredBy")]
        public List<Guid> RequiredBy { get; protected set; }

        [DataMember(Name = "Roots")]
        public List<Guid> Roots { get; protected set; }

        public UpdateDependency(List<Guid> requires, List<Guid> requiredBy, List<Guid> roots)
        {
            this.Requires = requires;
            this.RequiredBy = requiredBy;
            this.Roots = roots;
        }
    }
}
