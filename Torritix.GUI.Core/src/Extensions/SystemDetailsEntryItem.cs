namespace Torritix.GUI.Core.Extensions
{
    public class SystemDetailsEntryItem
    {
        /// <summary>
        /// Gets or sets the component type. Eg. Bios/Firmware
        /// </summary>
        public string ComponentType { get; set; }

        /// <summary>
        /// Gets or sets the diplay text. Eg. BIOS
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// Gets or sets the version. Eg. A01
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the affecting device type
        /// </summary>
        public string Device { get; set; }
    }
}
