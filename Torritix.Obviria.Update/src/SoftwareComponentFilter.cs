namespace Torritix.Obviria.Update
{
    /// <summary>
    /// What an update filter (an Expression of Predicate of this type) can test of a package.
    /// </summary>
    public sealed class SoftwareComponentFilter
    {
        public Criticality Criticality { get; }

        public ComponentType ComponentType { get; }

        public Category Category { get; }

        public bool IsIsvLocked { get; }

        public SoftwareComponentFilter(TorritixUpdatePackageInfo package)
        {
            this.Criticality = package.Criticality;
            this.ComponentType = package.ComponentType;
            this.Category = package.Category;
            this.IsIsvLocked = package.IsIsvLocked;
        }
    }
}
