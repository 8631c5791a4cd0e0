using System;
using System.Linq.Expressions;
using Torritix.Obviria.Update;

namespace Torritix.App.Core.UpdateFilters
{
    /// <summary>
    /// One predicate per update type, severity and device category; the clients combine them.
    /// </summary>
    public static class Filters
    {
        public static readonly Expression<Predicate<SoftwareComponentFilter>> CriticalCriticality = filter => filter.Criticality == Criticality.Critical;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> RecommendedCriticality = filter => filter.Criticality == Criticality.Recommended;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OptionalCriticality = filter => filter.Criticality == Criticality.Optional;

        public static readonly Expression<Predicate<SoftwareComponentFilter>> AppComponentType = filter => filter.ComponentType == ComponentType.Application;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> BiosComponentType = filter => filter.ComponentType == ComponentType.Bios;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> DriverComponentType = filter => filter.ComponentType == ComponentType.Driver;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> FirmwareComponentType = filter => filter.ComponentType == ComponentType.Firmware;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> UtilityComponentType = filter => filter.ComponentType == ComponentType.Utility;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherComponentTypes = filter =>
            filter.ComponentType != ComponentType.Application && filter.ComponentType != ComponentType.Bios && filter.ComponentType != ComponentType.Driver
            && filter.ComponentType != ComponentType.Firmware && filter.ComponentType != ComponentType.Utility;

        public static readonly Expression<Predicate<SoftwareComponentFilter>> AudioCategory = filter => filter.Category == Category.Audio;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> ChipSetCategory = filter => filter.Category == Category.Chipset;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> InputCategory = filter => filter.Category == Category.Input;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> NetworkCategory = filter => filter.Category == Category.Network;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> StorageCategory = filter => filter.Category == Category.Storage;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> VideoCategory = filter => filter.Category == Category.Video;
        public static readonly Expression<Predicate<SoftwareComponentFilter>> OtherCategories = filter =>
            filter.Category != Category.Audio && filter.Category != Category.Chipset && filter.Category != Category.Input
            && filter.Category != Category.Network && filter.Category != Category.Storage && filter.Category != Category.Video;
    }
}
