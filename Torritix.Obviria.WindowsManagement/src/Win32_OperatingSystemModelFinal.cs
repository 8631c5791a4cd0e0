/*
 * Builds a serializable copy of one framework OperatingSystem record, either of every property or
 * of only the properties the caller names. Both constructors first put the eight enum-typed
 * properties they validate on fixed named members, then copy values from the source. An enum value
 * is taken only when Enum.IsDefined finds a member for it; otherwise the default stays and the
 * refused value is traced. Each read of the source sits in a try whose catch passes a label and
 * the exception to TraceLogger, the one helper both constructors share, so a bad read costs one
 * property and not the whole object. The defaults have to come first, because the copy steps
 * overwrite them only on success.
 */
namespace Torritix.Obviria.WindowsManagement
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Linq;
    using static Torritix.Obviria.FrameworkCore.WMI.OperatingSystem;

    /// <summary>
    /// Serializable snapshot of one operating system record. The data contract name is the base
    /// class name, so serialized output carries the base type's contract name rather than this
    /// class's. Every property is copied in its own guarded step: a failed read is traced and
    /// skipped, never thrown to the caller.
    /// </summary>
    [Serializable]
    [DataContract(Name = "Win32_OperatingSystemModel")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_OperatingSystemModelFinal : Win32_OperatingSystemModel
    {
        /// <summary>
        /// Writes the message first, then the exception's message and stack trace only when they
        /// are non-blank. A null ex is allowed and gives a one-line trace, which is how the
        /// invalid-value paths report a rejected value without an exception.
        /// </summary>
        private void TraceLogger(string message, Exception ex = null)
        {
            // Trace.WriteLine is compiled only when the TRACE symbol is defined, so in a build
            // without it this helper writes nothing and each failure below passes without a
            // record. The label is written first so that the exception lines that follow can be
            // matched to it.
            System.Diagnostics.Trace.WriteLine(message);
            // The null-conditional turns a missing exception into a null message, which
            // IsNullOrWhiteSpace treats as blank. An exception whose message is empty or only
            // spaces likewise adds no line, which leaves just the label and the stack trace.
            if (!string.IsNullOrWhiteSpace(ex?.Message))
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
            }
            // Exceptions that arrive from the catch blocks in this class have been thrown, so
            // their stack trace is normally set. This check matters mostly for a null ex, which
            // prints the label alone.
            if (!string.IsNullOrWhiteSpace(ex?.StackTrace))
            {
                System.Diagnostics.Trace.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies every property from source. Each copy has its own try, so one failing getter
        /// leaves that property at its default and the rest still copy. If source is null, every
        /// step throws NullReferenceException, is caught and traced once per property, and the
        /// object keeps only the defaults set below.
        /// </summary>
        public Win32_OperatingSystemModelFinal(FrameworkCore.WMI.OperatingSystem source)
        {
            // Enum-typed properties get defaults before anything is copied. These values remain
            // whenever the source value is rejected by the defined-value check or its read throws,
            // so every enum property always holds a named member.
            this.DataExecutionPrevention_SupportPolicy = DataExecutionPrevention_SupportPolicyValues.Always_Off;
            // Each assignment here runs the property's setter, just as a later copy would. A later
            // step replaces the value only when the source value is accepted.
            this.EncryptionLevel = EncryptionLevelValues.RC2_128_bit;
            this.ForegroundApplicationBoost = ForegroundApplicationBoostValues.None;
            this.LargeSystemCache = LargeSystemCacheValues.Favor_program_responsiveness;
            this.OSProductSuite = OSProductSuiteValues.No_Microsoft_Product_Installed;
            // OSType and ProductType both start at their Unknown member. Unknown after
            // construction can therefore come from the source, from a refused value or from a
            // failed read, and only the trace output tells these apart.
            this.OSType = OSTypeValues.Unknown;
            this.ProductType = ProductTypeValues.Unknown;
            // SuiteMask and OSProductSuite are separate enum types that start on members with the
            // same name, so changing one default does not change the other.
            this.SuiteMask = SuiteMaskValues.No_Microsoft_Product_Installed;

            // Copy steps run in alphabetical order. Since each step is independent, the order
            // affects only the order of trace output.
            try{ this.BootDevice = source.BootDevice; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.BootDevice", ex); }

            // Properties that are not enum-typed get no default from this constructor. A failed
            // read leaves them at whatever the base class starts them with.
            try{ this.BuildNumber = source.BuildNumber; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.BuildNumber", ex); }

            // The trace label is a string literal and not nameof. Renaming a property needs a
            // matching edit here to keep the trace output searchable by the property's name.
            try{ this.BuildType = source.BuildType; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.BuildType", ex); }

            // Only a thrown exception is caught. A getter that returns null or an empty string has
            // that result assigned without any trace.
            try{ this.Caption = source.Caption; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Caption", ex); }

            // The label prefix is the base class name, the same name the data contract uses, not
            // the name of this class.
            try{ this.CodeSet = source.CodeSet; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CodeSet", ex); }

            // No parsing, range or format check runs on this value. The named-member check is
            // applied only to the eight enum-typed properties.
            try{ this.CountryCode = source.CountryCode; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CountryCode", ex); }

            // CreationClassName is copied before CSCreationClassName, so the sort ignores case. In
            // an ordinal comparison the capital S would come first.
            try{ this.CreationClassName = source.CreationClassName; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CreationClassName", ex); }

            // CSCreationClassName and CSName are read in separate steps, so a failure in one has
            // no effect on the other.
            try{ this.CSCreationClassName = source.CSCreationClassName; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSCreationClassName", ex); }

            try{ this.CSDVersion = source.CSDVersion; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSDVersion", ex); }

            try{ this.CSName = source.CSName; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CSName", ex); }

            // The flag for CurrentTimeZone is copied much later, in the Is...Null block. If either
            // read fails, the value and its flag can end up with different outcomes, for example a
            // value copied here while the flag stays at its initial state.
            try{ this.CurrentTimeZone = source.CurrentTimeZone; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.CurrentTimeZone", ex); }

            // Of the data execution prevention properties, only
            // DataExecutionPrevention_SupportPolicy is an enum with a named-member check. This one
            // and the next two are assigned directly.
            try{ this.DataExecutionPrevention_32BitApplications = source.DataExecutionPrevention_32BitApplications; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_32BitApplications", ex); }

            try{ this.DataExecutionPrevention_Available = source.DataExecutionPrevention_Available; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_Available", ex); }

            try{ this.DataExecutionPrevention_Drivers = source.DataExecutionPrevention_Drivers; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_Drivers", ex); }

            try{
                // The value is cast to int because Enum.IsDefined expects a value of the enum's
                // underlying type. If that type is not int, IsDefined throws ArgumentException,
                // which the catch below traces, and the default stays. Only values with their own
                // name pass. For example, a bit combination such as 1|2 that has no member of its
                // own is rejected, keeping the default set above.
                if (Enum.IsDefined(typeof(DataExecutionPrevention_SupportPolicyValues), (int)source.DataExecutionPrevention_SupportPolicy))
                {
                    // The stored value comes from a second read of the source getter, while the
                    // check above used the first read. On the refused path the getter is also read
                    // twice, since the trace message reads it again.
                    this.DataExecutionPrevention_SupportPolicy = source.DataExecutionPrevention_SupportPolicy;
                }
                else
                {
                    // A rejected value is traced with the number in brackets and the default set
                    // above is kept. No exception is raised, so the copy goes on to the next
                    // property.
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy [{source.DataExecutionPrevention_SupportPolicy}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy", ex); }

            // Debug, Distributed and the other values that have a flag are copied here without it.
            // Each flag is taken from source in the block that begins with IsCurrentTimeZoneNull.
            try{ this.Debug = source.Debug; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Debug", ex); }

            try{ this.Description = source.Description; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Description", ex); }

            try{ this.Distributed = source.Distributed; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Distributed", ex); }

            // Same named-value check as above. An undefined or unreadable EncryptionLevel keeps
            // the RC2_128_bit default.
            try{
                // The int cast and IsDefined both work on the first read of the getter. A throw
                // from either lands in this step's catch and is traced under the plain
                // EncryptionLevel label, not in the Invalid value form.
                if (Enum.IsDefined(typeof(EncryptionLevelValues), (int)source.EncryptionLevel))
                {
                    this.EncryptionLevel = source.EncryptionLevel;
                }
                else
                {
                    // Interpolation formats the enum through its ToString, so a value with no
                    // member prints as its number, for example [5]. For an enum marked with the
                    // Flags attribute, a mix of named bits prints instead as their names joined by
                    // commas.
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.EncryptionLevel [{source.EncryptionLevel}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.EncryptionLevel", ex); }

            // An undefined or unreadable value keeps the None default.
            try{
                if (Enum.IsDefined(typeof(ForegroundApplicationBoostValues), (int)source.ForegroundApplicationBoost))
                {
                    this.ForegroundApplicationBoost = source.ForegroundApplicationBoost;
                }
                else
                {
                    // The bracketed value shows which number was refused. The object itself keeps
                    // no record of the rejection, so the trace is the only place it appears.
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.ForegroundApplicationBoost [{source.ForegroundApplicationBoost}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.ForegroundApplicationBoost", ex); }

            // Memory sizes are stored exactly as the source reports them. No unit conversion or
            // rounding happens in this class.
            try{ this.FreePhysicalMemory = source.FreePhysicalMemory; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreePhysicalMemory", ex); }

            try{ this.FreeSpaceInPagingFiles = source.FreeSpaceInPagingFiles; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreeSpaceInPagingFiles", ex); }

            try{ this.FreeVirtualMemory = source.FreeVirtualMemory; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.FreeVirtualMemory", ex); }

            // Date and time values are copied with no conversion, including no time zone
            // conversion. The same holds for LastBootUpTime and LocalDateTime further down.
            try{ this.InstallDate = source.InstallDate; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.InstallDate", ex); }

            // The Is...Null flags are copied as separate guarded steps after the values. A failure
            // reading a flag leaves its prior state, even when the matching value copied.
            try{ this.IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsCurrentTimeZoneNull", ex); }

            // From here on, the steps read only Is...Null flags. Each one is a plain assignment
            // with no check, since a flag carries no value that needs validating.
            try{ this.IsDataExecutionPrevention_32BitApplicationsNull = source.IsDataExecutionPrevention_32BitApplicationsNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_32BitApplicationsNull", ex); }

            try{ this.IsDataExecutionPrevention_AvailableNull = source.IsDataExecutionPrevention_AvailableNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_AvailableNull", ex); }

            try{ this.IsDataExecutionPrevention_DriversNull = source.IsDataExecutionPrevention_DriversNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_DriversNull", ex); }

            try{ this.IsDataExecutionPrevention_SupportPolicyNull = source.IsDataExecutionPrevention_SupportPolicyNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDataExecutionPrevention_SupportPolicyNull", ex); }

            // Debug was assigned further up, so when this read succeeds, the source's flag
            // replaces whatever state the Debug assignment left in IsDebugNull.
            try{ this.IsDebugNull = source.IsDebugNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDebugNull", ex); }

            try{ this.IsDistributedNull = source.IsDistributedNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsDistributedNull", ex); }

            try{ this.IsEncryptionLevelNull = source.IsEncryptionLevelNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsEncryptionLevelNull", ex); }

            try{ this.IsForegroundApplicationBoostNull = source.IsForegroundApplicationBoostNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsForegroundApplicationBoostNull", ex); }

            try{ this.IsFreePhysicalMemoryNull = source.IsFreePhysicalMemoryNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreePhysicalMemoryNull", ex); }

            try{ this.IsFreeSpaceInPagingFilesNull = source.IsFreeSpaceInPagingFilesNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreeSpaceInPagingFilesNull", ex); }

            try{ this.IsFreeVirtualMemoryNull = source.IsFreeVirtualMemoryNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsFreeVirtualMemoryNull", ex); }

            // InstallDate and its flag have separate catches, so they fail independently. After
            // this step both come from source unless one of the two reads failed.
            try{ this.IsInstallDateNull = source.IsInstallDateNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsInstallDateNull", ex); }

            // This flag is copied before LargeSystemCache itself. When that value is later
            // refused, the flag still shows the source's null state while the property holds
            // Favor_program_responsiveness.
            try{ this.IsLargeSystemCacheNull = source.IsLargeSystemCacheNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLargeSystemCacheNull", ex); }

            try{ this.IsLastBootUpTimeNull = source.IsLastBootUpTimeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLastBootUpTimeNull", ex); }

            try{ this.IsLocalDateTimeNull = source.IsLocalDateTimeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsLocalDateTimeNull", ex); }

            try{ this.IsMaxNumberOfProcessesNull = source.IsMaxNumberOfProcessesNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsMaxNumberOfProcessesNull", ex); }

            try{ this.IsMaxProcessMemorySizeNull = source.IsMaxProcessMemorySizeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsMaxProcessMemorySizeNull", ex); }

            try{ this.IsNumberOfLicensedUsersNull = source.IsNumberOfLicensedUsersNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfLicensedUsersNull", ex); }

            try{ this.IsNumberOfProcessesNull = source.IsNumberOfProcessesNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfProcessesNull", ex); }

            try{ this.IsNumberOfUsersNull = source.IsNumberOfUsersNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsNumberOfUsersNull", ex); }

            try{ this.IsOperatingSystemSKUNull = source.IsOperatingSystemSKUNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOperatingSystemSKUNull", ex); }

            try{ this.IsOSLanguageNull = source.IsOSLanguageNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSLanguageNull", ex); }

            try{ this.IsOSProductSuiteNull = source.IsOSProductSuiteNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSProductSuiteNull", ex); }

            // OSType is validated after this step. A flag saying the source value is present can
            // therefore sit beside an OSType that fell back to Unknown.
            try{ this.IsOSTypeNull = source.IsOSTypeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsOSTypeNull", ex); }

            try{ this.IsPAEEnabledNull = source.IsPAEEnabledNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPAEEnabledNull", ex); }

            try{ this.IsPortableOperatingSystemNull = source.IsPortableOperatingSystemNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPortableOperatingSystemNull", ex); }

            try{ this.IsPrimaryNull = source.IsPrimaryNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsPrimaryNull", ex); }

            try{ this.IsProductTypeNull = source.IsProductTypeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsProductTypeNull", ex); }

            try{ this.IsServicePackMajorVersionNull = source.IsServicePackMajorVersionNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsServicePackMajorVersionNull", ex); }

            try{ this.IsServicePackMinorVersionNull = source.IsServicePackMinorVersionNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsServicePackMinorVersionNull", ex); }

            try{ this.IsSizeStoredInPagingFilesNull = source.IsSizeStoredInPagingFilesNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsSizeStoredInPagingFilesNull", ex); }

            try{ this.IsSuiteMaskNull = source.IsSuiteMaskNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsSuiteMaskNull", ex); }

            try{ this.IsTotalSwapSpaceSizeNull = source.IsTotalSwapSpaceSizeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalSwapSpaceSizeNull", ex); }

            try{ this.IsTotalVirtualMemorySizeNull = source.IsTotalVirtualMemorySizeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalVirtualMemorySizeNull", ex); }

            // The flag block sits where the Is prefix falls in alphabetical order. Values from
            // LargeSystemCache onward are copied after their flags, and values that sort before
            // the block are copied ahead of theirs.
            try{ this.IsTotalVisibleMemorySizeNull = source.IsTotalVisibleMemorySizeNull; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.IsTotalVisibleMemorySizeNull", ex); }

            // An undefined or unreadable value keeps the Favor_program_responsiveness default.
            try{
                // A refused value is traced in the Invalid value form and raises no exception. The
                // catch is then not entered, so exactly one trace line is written for this
                // property.
                if (Enum.IsDefined(typeof(LargeSystemCacheValues), (int)source.LargeSystemCache))
                {
                    this.LargeSystemCache = source.LargeSystemCache;
                }
                else
                {
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.LargeSystemCache [{source.LargeSystemCache}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.LargeSystemCache", ex); }

            try{ this.LastBootUpTime = source.LastBootUpTime; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.LastBootUpTime", ex); }

            try{ this.LocalDateTime = source.LocalDateTime; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.LocalDateTime", ex); }

            // Locale has no Is...Null flag in this class, so a missing value shows up only as
            // whatever the getter returns.
            try{ this.Locale = source.Locale; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Locale", ex); }

            try{ this.ManagementClassName = source.ManagementClassName; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.ManagementClassName", ex); }

            try{ this.Manufacturer = source.Manufacturer; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Manufacturer", ex); }

            // MaxNumberOfProcesses and MaxProcessMemorySize have flags that were copied in the
            // block above. Unlike CurrentTimeZone, their flags are taken before the values.
            try{ this.MaxNumberOfProcesses = source.MaxNumberOfProcesses; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.MaxNumberOfProcesses", ex); }

            try{ this.MaxProcessMemorySize = source.MaxProcessMemorySize; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.MaxProcessMemorySize", ex); }

            // The getter's result is stored as returned. This step makes no element-by-element
            // copy of its own.
            try{ this.MUILanguages = source.MUILanguages; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.MUILanguages", ex); }

            try{ this.Name = source.Name; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Name", ex); }

            try{ this.NumberOfLicensedUsers = source.NumberOfLicensedUsers; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfLicensedUsers", ex); }

            try{ this.NumberOfProcesses = source.NumberOfProcesses; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfProcesses", ex); }

            try{ this.NumberOfUsers = source.NumberOfUsers; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.NumberOfUsers", ex); }

            try{ this.OperatingSystemSKU = source.OperatingSystemSKU; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OperatingSystemSKU", ex); }

            try{ this.Organization = source.Organization; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Organization", ex); }

            try{ this.OriginatingNamespace = source.OriginatingNamespace; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OriginatingNamespace", ex); }

            try{ this.OSArchitecture = source.OSArchitecture; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSArchitecture", ex); }

            // OSLanguage is assigned directly with no named-member check, unlike OSProductSuite
            // just below, so any number the source reports is kept.
            try{ this.OSLanguage = source.OSLanguage; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSLanguage", ex); }

            // An undefined or unreadable value keeps the No_Microsoft_Product_Installed default.
            try{
                // The cast yields the enum's raw number. A source value of 0, for instance, passes
                // only if some member of OSProductSuiteValues has the value 0.
                if (Enum.IsDefined(typeof(OSProductSuiteValues), (int)source.OSProductSuite))
                {
                    this.OSProductSuite = source.OSProductSuite;
                }
                else
                {
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.OSProductSuite [{source.OSProductSuite}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSProductSuite", ex); }

            // An undefined or unreadable value keeps the Unknown default.
            try{
                // OSType goes through the same check. A number with no member, such as one past
                // the highest defined value, is refused and traced.
                if (Enum.IsDefined(typeof(OSTypeValues), (int)source.OSType))
                {
                    this.OSType = source.OSType;
                }
                else
                {
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.OSType [{source.OSType}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OSType", ex); }

            // OtherTypeDescription is copied whether or not OSType was accepted. Nothing in this
            // constructor ties the two together.
            try{ this.OtherTypeDescription = source.OtherTypeDescription; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.OtherTypeDescription", ex); }

            try{ this.PAEEnabled = source.PAEEnabled; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.PAEEnabled", ex); }

            try{ this.PlusProductID = source.PlusProductID; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.PlusProductID", ex); }

            try{ this.PlusVersionNumber = source.PlusVersionNumber; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.PlusVersionNumber", ex); }

            try{ this.PortableOperatingSystem = source.PortableOperatingSystem; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.PortableOperatingSystem", ex); }

            try{ this.Primary = source.Primary; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Primary", ex); }

            // An undefined or unreadable value keeps the Unknown default.
            try{
                // ProductType shares the Unknown fallback with OSType. A refusal here is traced
                // under its own label, so the two can be told apart in the output.
                if (Enum.IsDefined(typeof(ProductTypeValues), (int)source.ProductType))
                {
                    this.ProductType = source.ProductType;
                }
                else
                {
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.ProductType [{source.ProductType}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.ProductType", ex); }

            try{ this.RegisteredUser = source.RegisteredUser; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.RegisteredUser", ex); }

            // SerialNumber, RegisteredUser and Organization are plain values with no flag or
            // check, each copied at its sorted position.
            try{ this.SerialNumber = source.SerialNumber; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SerialNumber", ex); }

            // ServicePackMajorVersion and ServicePackMinorVersion are separate steps. One can copy
            // while the other fails, which leaves a mixed version pair.
            try{ this.ServicePackMajorVersion = source.ServicePackMajorVersion; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.ServicePackMajorVersion", ex); }

            try{ this.ServicePackMinorVersion = source.ServicePackMinorVersion; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.ServicePackMinorVersion", ex); }

            try{ this.SizeStoredInPagingFiles = source.SizeStoredInPagingFiles; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SizeStoredInPagingFiles", ex); }

            try{ this.Status = source.Status; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Status", ex); }

            // SuiteMask and OSProductSuite go through the same named-value check. A value
            // combining several named members is rejected unless that exact combination is itself
            // a member.
            try{
                if (Enum.IsDefined(typeof(SuiteMaskValues), (int)source.SuiteMask))
                {
                    this.SuiteMask = source.SuiteMask;
                }
                else
                {
                    TraceLogger($"Invalid value: Win32_OperatingSystemModel.SuiteMask [{source.SuiteMask}]");
                }
            }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SuiteMask", ex); }

            // Device, directory and drive values are stored as the source gives them. No path
            // check or normalisation happens here.
            try{ this.SystemDevice = source.SystemDevice; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDevice", ex); }

            try{ this.SystemDirectory = source.SystemDirectory; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDirectory", ex); }

            try{ this.SystemDrive = source.SystemDrive; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.SystemDrive", ex); }

            // The three total sizes are copied after their flags, which were set in the block
            // above. A failing value read here leaves its flag already taken from source.
            try{ this.TotalSwapSpaceSize = source.TotalSwapSpaceSize; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalSwapSpaceSize", ex); }

            try{ this.TotalVirtualMemorySize = source.TotalVirtualMemorySize; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalVirtualMemorySize", ex); }

            try{ this.TotalVisibleMemorySize = source.TotalVisibleMemorySize; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.TotalVisibleMemorySize", ex); }

            // Version is stored as reported. Nothing in this class parses or compares it.
            try{ this.Version = source.Version; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.Version", ex); }

            // This is the last step. Construction ends with no summary trace, so failures are
            // visible only through the per-step lines written above.
            try{ this.WindowsDirectory = source.WindowsDirectory; }
            catch(Exception ex) { TraceLogger("Win32_OperatingSystemModel.WindowsDirectory", ex); }

        }

        /// <summary>
        /// Copies only the properties whose names appear in selectedProperties. Names match the
        /// case labels exactly and case-sensitively. A name with no case is ignored without a
        /// trace, and a repeated name simply copies again. A null array throws from the foreach
        /// itself; that throw sits outside the per-name try and reaches the caller, after the enum
        /// defaults are already set.
        /// </summary>
        public Win32_OperatingSystemModelFinal(FrameworkCore.WMI.OperatingSystem source, string[] selectedProperties)
        {
            // Same enum defaults as the full copy, so unselected or rejected enum properties still
            // hold a named member.
            this.DataExecutionPrevention_SupportPolicy = DataExecutionPrevention_SupportPolicyValues.Always_Off;
            // The properties given defaults here are the same eight that the switch below
            // validates with IsDefined.
            this.EncryptionLevel = EncryptionLevelValues.RC2_128_bit;
            this.ForegroundApplicationBoost = ForegroundApplicationBoostValues.None;
            this.LargeSystemCache = LargeSystemCacheValues.Favor_program_responsiveness;
            this.OSProductSuite = OSProductSuiteValues.No_Microsoft_Product_Installed;
            this.OSType = OSTypeValues.Unknown;
            this.ProductType = ProductTypeValues.Unknown;
            // These defaults are set even for names that are never selected. An enum property that
            // is absent from the list still reads as its default member and not as whatever the
            // base class starts it with.
            this.SuiteMask = SuiteMaskValues.No_Microsoft_Product_Installed;
            // An empty array leaves the object with only the enum defaults, and every Is...Null
            // flag keeps its initial state.
            foreach (var propName in selectedProperties)
            {
                // The try is per name, so a failing getter stops only that property's case. The
                // trace names the requested property.
                try{
                    // Take selectedProperties = {"Caption", "caption", "OSType", null}. "Caption"
                    // copies. "caption" matches no case and is skipped. "OSType" copies its flag
                    // and then the validated value. The null element matches no case label, so the
                    // switch skips it without throwing.
                    switch (propName)
                    {
                        // String-valued and other properties with no Is...Null counterpart copy
                        // only the value, so there is no flag to keep in step with them.
                        case "BootDevice":
                            // A case reads from source only after its label matches. A null source
                            // therefore produces a traced NullReferenceException only for names
                            // that match a case, and unmatched names never touch source.
                            this.BootDevice = source.BootDevice;
                            break;

                        case "BuildNumber":
                            // Case labels are compared by ordinal string equality. "buildnumber"
                            // or "BuildNumber " with a trailing space matches nothing.
                            this.BuildNumber = source.BuildNumber;
                            break;

                        case "BuildType":
                            this.BuildType = source.BuildType;
                            break;

                        case "Caption":
                            this.Caption = source.Caption;
                            break;

                        case "CodeSet":
                            this.CodeSet = source.CodeSet;
                            break;

                        case "CountryCode":
                            this.CountryCode = source.CountryCode;
                            break;

                        case "CreationClassName":
                            this.CreationClassName = source.CreationClassName;
                            break;

                        case "CSCreationClassName":
                            this.CSCreationClassName = source.CSCreationClassName;
                            break;

                        case "CSDVersion":
                            this.CSDVersion = source.CSDVersion;
                            break;

                        case "CSName":
                            this.CSName = source.CSName;
                            break;

                        // Here the Is...Null flag is copied before the value. If the value getter
                        // throws, the flag has already been taken from source while the value
                        // keeps its prior state.
                        case "CurrentTimeZone":
                            // Selecting CurrentTimeZone is the only way to copy
                            // IsCurrentTimeZoneNull here. There is no case for a flag's own name,
                            // so a list entry such as "IsCurrentTimeZoneNull" is skipped.
                            this.IsCurrentTimeZoneNull = source.IsCurrentTimeZoneNull;
                            this.CurrentTimeZone = source.CurrentTimeZone;
                            break;

                        case "DataExecutionPrevention_32BitApplications":
                            this.IsDataExecutionPrevention_32BitApplicationsNull = source.IsDataExecutionPrevention_32BitApplicationsNull;
                            this.DataExecutionPrevention_32BitApplications = source.DataExecutionPrevention_32BitApplications;
                            break;

                        case "DataExecutionPrevention_Available":
                            this.IsDataExecutionPrevention_AvailableNull = source.IsDataExecutionPrevention_AvailableNull;
                            this.DataExecutionPrevention_Available = source.DataExecutionPrevention_Available;
                            break;

                        case "DataExecutionPrevention_Drivers":
                            this.IsDataExecutionPrevention_DriversNull = source.IsDataExecutionPrevention_DriversNull;
                            this.DataExecutionPrevention_Drivers = source.DataExecutionPrevention_Drivers;
                            break;

                        // The null flag is taken from source even when the value is then rejected.
                        // In that case the flag reflects the source while the property holds the
                        // default Always_Off.
                        case "DataExecutionPrevention_SupportPolicy":
                            this.IsDataExecutionPrevention_SupportPolicyNull = source.IsDataExecutionPrevention_SupportPolicyNull;
                            // Same int cast and named-value check as the full copy. A non-int
                            // underlying type throws and is traced by the outer catch with this
                            // property's name.
                            if (Enum.IsDefined(typeof(DataExecutionPrevention_SupportPolicyValues), (int)source.DataExecutionPrevention_SupportPolicy))
                            {
                                this.DataExecutionPrevention_SupportPolicy = source.DataExecutionPrevention_SupportPolicy;
                            }
                            else
                            {
                                // A rejected value is traced and the default is kept. The loop
                                // continues with the next selected name.
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.DataExecutionPrevention_SupportPolicy [{source.DataExecutionPrevention_SupportPolicy}]");
                            }
                            // This break leaves the switch and not the loop, so the foreach moves
                            // on to the next name.
                            break;

                        case "Debug":
                            this.IsDebugNull = source.IsDebugNull;
                            this.Debug = source.Debug;
                            break;

                        case "Description":
                            this.Description = source.Description;
                            break;

                        case "Distributed":
                            this.IsDistributedNull = source.IsDistributedNull;
                            this.Distributed = source.Distributed;
                            break;

                        // The flag is copied first, so it can disagree with a rejected value that
                        // falls back to RC2_128_bit.
                        case "EncryptionLevel":
                            this.IsEncryptionLevelNull = source.IsEncryptionLevelNull;
                            if (Enum.IsDefined(typeof(EncryptionLevelValues), (int)source.EncryptionLevel))
                            {
                                this.EncryptionLevel = source.EncryptionLevel;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.EncryptionLevel [{source.EncryptionLevel}]");
                            }
                            // Any exception inside this case, including one from the cast or from
                            // formatting the trace message, reaches the loop's catch and is
                            // labelled with propName, which here is "EncryptionLevel".
                            break;

                        // The flag is copied first. A rejected value leaves the None default in
                        // place.
                        case "ForegroundApplicationBoost":
                            this.IsForegroundApplicationBoostNull = source.IsForegroundApplicationBoostNull;
                            if (Enum.IsDefined(typeof(ForegroundApplicationBoostValues), (int)source.ForegroundApplicationBoost))
                            {
                                this.ForegroundApplicationBoost = source.ForegroundApplicationBoost;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.ForegroundApplicationBoost [{source.ForegroundApplicationBoost}]");
                            }
                            break;

                        case "FreePhysicalMemory":
                            // Flag and value share one try. A name listed twice runs both reads
                            // twice, and the later results are the ones kept.
                            this.IsFreePhysicalMemoryNull = source.IsFreePhysicalMemoryNull;
                            this.FreePhysicalMemory = source.FreePhysicalMemory;
                            break;

                        case "FreeSpaceInPagingFiles":
                            this.IsFreeSpaceInPagingFilesNull = source.IsFreeSpaceInPagingFilesNull;
                            this.FreeSpaceInPagingFiles = source.FreeSpaceInPagingFiles;
                            break;

                        case "FreeVirtualMemory":
                            this.IsFreeVirtualMemoryNull = source.IsFreeVirtualMemoryNull;
                            this.FreeVirtualMemory = source.FreeVirtualMemory;
                            break;

                        case "InstallDate":
                            this.IsInstallDateNull = source.IsInstallDateNull;
                            this.InstallDate = source.InstallDate;
                            break;

                        // The flag is copied first. A rejected value leaves
                        // Favor_program_responsiveness in place.
                        case "LargeSystemCache":
                            this.IsLargeSystemCacheNull = source.IsLargeSystemCacheNull;
                            if (Enum.IsDefined(typeof(LargeSystemCacheValues), (int)source.LargeSystemCache))
                            {
                                this.LargeSystemCache = source.LargeSystemCache;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.LargeSystemCache [{source.LargeSystemCache}]");
                            }
                            break;

                        case "LastBootUpTime":
                            this.IsLastBootUpTimeNull = source.IsLastBootUpTimeNull;
                            this.LastBootUpTime = source.LastBootUpTime;
                            break;

                        case "LocalDateTime":
                            this.IsLocalDateTimeNull = source.IsLocalDateTimeNull;
                            this.LocalDateTime = source.LocalDateTime;
                            break;

                        case "Locale":
                            this.Locale = source.Locale;
                            break;

                        case "ManagementClassName":
                            this.ManagementClassName = source.ManagementClassName;
                            break;

                        case "Manufacturer":
                            this.Manufacturer = source.Manufacturer;
                            break;

                        case "MaxNumberOfProcesses":
                            this.IsMaxNumberOfProcessesNull = source.IsMaxNumberOfProcessesNull;
                            this.MaxNumberOfProcesses = source.MaxNumberOfProcesses;
                            break;

                        case "MaxProcessMemorySize":
                            this.IsMaxProcessMemorySizeNull = source.IsMaxProcessMemorySizeNull;
                            this.MaxProcessMemorySize = source.MaxProcessMemorySize;
                            break;

                        case "MUILanguages":
                            this.MUILanguages = source.MUILanguages;
                            break;

                        case "Name":
                            this.Name = source.Name;
                            break;

                        case "NumberOfLicensedUsers":
                            this.IsNumberOfLicensedUsersNull = source.IsNumberOfLicensedUsersNull;
                            this.NumberOfLicensedUsers = source.NumberOfLicensedUsers;
                            break;

                        case "NumberOfProcesses":
                            this.IsNumberOfProcessesNull = source.IsNumberOfProcessesNull;
                            this.NumberOfProcesses = source.NumberOfProcesses;
                            break;

                        case "NumberOfUsers":
                            this.IsNumberOfUsersNull = source.IsNumberOfUsersNull;
                            this.NumberOfUsers = source.NumberOfUsers;
                            break;

                        case "OperatingSystemSKU":
                            this.IsOperatingSystemSKUNull = source.IsOperatingSystemSKUNull;
                            this.OperatingSystemSKU = source.OperatingSystemSKU;
                            break;

                        case "Organization":
                            this.Organization = source.Organization;
                            break;

                        case "OriginatingNamespace":
                            this.OriginatingNamespace = source.OriginatingNamespace;
                            break;

                        case "OSArchitecture":
                            this.OSArchitecture = source.OSArchitecture;
                            break;

                        case "OSLanguage":
                            this.IsOSLanguageNull = source.IsOSLanguageNull;
                            this.OSLanguage = source.OSLanguage;
                            break;

                        // The flag is copied first. A bit combination without its own named member
                        // is rejected, keeping No_Microsoft_Product_Installed.
                        case "OSProductSuite":
                            this.IsOSProductSuiteNull = source.IsOSProductSuiteNull;
                            if (Enum.IsDefined(typeof(OSProductSuiteValues), (int)source.OSProductSuite))
                            {
                                this.OSProductSuite = source.OSProductSuite;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.OSProductSuite [{source.OSProductSuite}]");
                            }
                            break;

                        // The flag is copied first. A rejected value leaves Unknown in place.
                        case "OSType":
                            this.IsOSTypeNull = source.IsOSTypeNull;
                            if (Enum.IsDefined(typeof(OSTypeValues), (int)source.OSType))
                            {
                                this.OSType = source.OSType;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.OSType [{source.OSType}]");
                            }
                            break;

                        case "OtherTypeDescription":
                            this.OtherTypeDescription = source.OtherTypeDescription;
                            break;

                        case "PAEEnabled":
                            this.IsPAEEnabledNull = source.IsPAEEnabledNull;
                            this.PAEEnabled = source.PAEEnabled;
                            break;

                        case "PlusProductID":
                            this.PlusProductID = source.PlusProductID;
                            break;

                        case "PlusVersionNumber":
                            this.PlusVersionNumber = source.PlusVersionNumber;
                            break;

                        case "PortableOperatingSystem":
                            this.IsPortableOperatingSystemNull = source.IsPortableOperatingSystemNull;
                            this.PortableOperatingSystem = source.PortableOperatingSystem;
                            break;

                        case "Primary":
                            this.IsPrimaryNull = source.IsPrimaryNull;
                            this.Primary = source.Primary;
                            break;

                        // The flag is copied first. A rejected value leaves Unknown in place.
                        case "ProductType":
                            this.IsProductTypeNull = source.IsProductTypeNull;
                            if (Enum.IsDefined(typeof(ProductTypeValues), (int)source.ProductType))
                            {
                                this.ProductType = source.ProductType;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.ProductType [{source.ProductType}]");
                            }
                            break;

                        case "RegisteredUser":
                            this.RegisteredUser = source.RegisteredUser;
                            break;

                        case "SerialNumber":
                            this.SerialNumber = source.SerialNumber;
                            break;

                        case "ServicePackMajorVersion":
                            // Each name copies only its own flag-and-value pair. Selecting
                            // ServicePackMajorVersion does not bring ServicePackMinorVersion with
                            // it.
                            this.IsServicePackMajorVersionNull = source.IsServicePackMajorVersionNull;
                            this.ServicePackMajorVersion = source.ServicePackMajorVersion;
                            break;

                        case "ServicePackMinorVersion":
                            this.IsServicePackMinorVersionNull = source.IsServicePackMinorVersionNull;
                            this.ServicePackMinorVersion = source.ServicePackMinorVersion;
                            break;

                        case "SizeStoredInPagingFiles":
                            this.IsSizeStoredInPagingFilesNull = source.IsSizeStoredInPagingFilesNull;
                            this.SizeStoredInPagingFiles = source.SizeStoredInPagingFiles;
                            break;

                        case "Status":
                            this.Status = source.Status;
                            break;

                        // The flag is copied first. As with OSProductSuite, an unnamed combination
                        // of bits is rejected and No_Microsoft_Product_Installed is kept.
                        case "SuiteMask":
                            this.IsSuiteMaskNull = source.IsSuiteMaskNull;
                            if (Enum.IsDefined(typeof(SuiteMaskValues), (int)source.SuiteMask))
                            {
                                this.SuiteMask = source.SuiteMask;
                            }
                            else
                            {
                                TraceLogger($"Invalid value: Win32_OperatingSystemModel.SuiteMask [{source.SuiteMask}]");
                            }
                            break;

                        case "SystemDevice":
                            this.SystemDevice = source.SystemDevice;
                            break;

                        case "SystemDirectory":
                            this.SystemDirectory = source.SystemDirectory;
                            break;

                        case "SystemDrive":
                            this.SystemDrive = source.SystemDrive;
                            break;

                        case "TotalSwapSpaceSize":
                            this.IsTotalSwapSpaceSizeNull = source.IsTotalSwapSpaceSizeNull;
                            this.TotalSwapSpaceSize = source.TotalSwapSpaceSize;
                            break;

                        case "TotalVirtualMemorySize":
                            this.IsTotalVirtualMemorySizeNull = source.IsTotalVirtualMemorySizeNull;
                            this.TotalVirtualMemorySize = source.TotalVirtualMemorySize;
                            break;

                        case "TotalVisibleMemorySize":
                            this.IsTotalVisibleMemorySizeNull = source.IsTotalVisibleMemorySizeNull;
                            this.TotalVisibleMemorySize = source.TotalVisibleMemorySize;
                            break;

                        // Passing every case name once gives the same set of assignments as the
                        // one-argument constructor. The results differ only in step order and in
                        // each flag sharing one try with its value.
                        case "Version":
                            this.Version = source.Version;
                            break;

                        // No default case is present, so unknown property names fall through the
                        // switch and are silently skipped.
                        case "WindowsDirectory":
                            this.WindowsDirectory = source.WindowsDirectory;
                            break;

                    }
                }catch(Exception ex) { TraceLogger($"Win32_OperatingSystemModel.{propName}", ex); }
            }
        }
    }
}
