namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// A static class to hold constant fields used in the LogData Xml.
    /// </summary>
    public static class LogDataXmlFields
    {
        /// <summary>
        /// Gets the Type Xml tag name (Type)
        /// </summary>
        public const string Type = "Type";

        /// <summary>
        /// Gets the Reboot Xml tag name (Reboot)
        /// </summary>
        public const string Reboot = "Reboot";

        /// <summary>
        /// Gets the ReleaseID Xml tag name (ReleaseID)
        /// </summary>
        public const string ReleaseID = "ReleaseID";

        /// <summary>
        /// Gets the Description Xml tag name (Description)
        /// </summary>
        public const string Description = "Description";

        /// <summary>
        /// Gets the Version Xml tag name (VendorVersion)
        /// </summary>
        public const string Version = "VendorVersion";

        /// <summary>
        /// Gets the Criticality Xml tag name (Criticality)
        /// </summary>
        public const string Criticality = "Criticality";

        /// <summary>
        /// Gets the Date Xml tag name (Date)
        /// </summary>
        public const string Date = "Date";

        /// <summary>
        /// Gets the UpdateType Xml tag name (UpdateType)
        /// </summary>
        public const string UpdateType = "UpdateType";

        /// <summary>
        /// Gets the Category Xml tag name (Category)
        /// </summary>
        public const string Category = "Category";

        /// <summary>
        /// Gets the Status Xml tag name (Status)
        /// </summary>
        public const string Status = "Status";

        /// <summary>
        /// Gets the Data Xml tag name (Data)
        /// </summary>
        public const string Data = "Data";

        /// <summary>
        /// Gets the ExitCode Xml tag name (ExitCode)
        /// </summary>
        public const string ExitCode = "ExitCode";

        /// <summary>
        /// Gets the Name Xml tag name (Name)
        /// </summary>
        public const string Name = "Name";

        /// <summary>
        /// Gets the Error Xml tag name (Error)
        /// </summary>
        public const string Error = "Error";

        /// <summary>
        /// Gets the Framework Xml tag name (Framework)
        /// </summary>
        public const string Framework = "Framework";

        /// <summary>
        /// Gets the Size Xml tag name (Size)
        /// </summary>
        public const string Size = "Size";

        /// <summary>
        /// Gets the ErrorCode Xml tag name (ErrorCode)
        /// </summary>
        public const string ErrorCode = "ErrorCode";

        /// <summary>
        /// Gets the Process Xml tag name (Process)
        /// </summary>
        public const string Process = "Process";
    }
}
