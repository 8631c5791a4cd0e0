namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// A static class to hold constant values for LogData Xml.
    /// </summary>
    public static class LogDataType
    {
        /// <summary>
        /// Gets the install constant (Install)
        /// </summary>
        public const string Install = "Install";

        /// <summary>
        /// Gets the download constant (Download)
        /// </summary>
        public const string Download = "Download";

        /// <summary>
        /// Gets the log constant (Log)
        /// </summary>
        public const string Log = "Log";

        /// <summary>
        /// Gets the error constant (Error)
        /// </summary>
        public const string Error = "Error";

        /// <summary>
        /// Gets the hidden constant (Hidden)
        /// </summary>
        public const string Hidden = "Hidden";
    }
}
