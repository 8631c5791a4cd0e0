/*
 * Parses one inventory XML document whose root is SVMInventory and turns its System,
 * OperatingSystem and Device elements into plain objects: InvColSystem, InvColOperatingSystem, and
 * InvColDevice, each holding its InvColApplication children. The ScanInventory constructor parses
 * the text and checks the root once. GetSystemInfo, GetOperatingSystemInfo and GetSystemDevices
 * each build their object on the first call, under one shared lock, and cache it, so later calls
 * return the same instance. GetSystemID, GetDevice and IsComponentID fill an empty cache through
 * those methods and then read from it. The static IsICDataInvalid loads a file and only reports
 * whether a required element is absent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using System.Xml;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects
{
    using Logger;

    /// <summary>
    /// Serves details for a system based scan inventory.
    /// </summary>
    public class InvColApplication
    {
        /// <summary>
        /// Each instance gets its own empty InvColDisplay, so DMDisplay is not null on a new object
        /// unless a caller assigns null.
        /// </summary>
        private InvColDisplay _dmDisplay = new InvColDisplay();
        public InvColDisplay DMDisplay { get { return _dmDisplay; } set { _dmDisplay = value; } }
        /// <summary>
        /// The string fields start as string.Empty, but the setters store whatever they are given,
        /// null included; only InvColDisplay.Text and InvColSystem.SystemID turn null into empty.
        /// </summary>
        private string _componentType = string.Empty;

        public string ComponentType
        {
            get
            {
                return _componentType;
            }
            set
            {
                _componentType = value;
            }
        }
        private string _version = string.Empty;

        public string Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
            }
        }
        private string _packageVersion = string.Empty;

        public string PackageVersion
        {
            get
            {
                return _packageVersion;
            }
            set
            {
                _packageVersion = value;
            }
        }
        private string _subComponentID = string.Empty;

        public string SubComponentID
        {
            get
            {
                return _subComponentID;
            }
            set
            {
                _subComponentID = value;
            }
        }
        private string _display = string.Empty;

        public string Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }
    }

    /// <summary>
    /// One Device element of the inventory. GetSystemDevices fills ComponentID, VendorID,
    /// SubVendorID, DeviceID, SubDeviceID, Display and DeviceApplications from the element's
    /// attributes and Application children.
    /// </summary>
    public class InvColDevice
    {
        private InvColDisplay _dmDisplay = new InvColDisplay();
        public InvColDisplay DMDisplay { get { return _dmDisplay; } set { _dmDisplay = value; } }

        #region Compatible for CCG-Device
        /// <summary>
        /// Starts as an empty list. GetSystemDevices also assigns a fresh list before adding
        /// applications, so a device without Application children has an empty list, not null.
        /// </summary>
        private List<InvColApplication> _deviceApplications = new List<InvColApplication>();

        public List<InvColApplication> DeviceApplications
        {
            get
            {
                return _deviceApplications;
            }
            set
            {
                _deviceApplications = value;
            }
        }
        private string _bus = string.Empty;

        public string Bus
        {
            get
            {
                return _bus;
            }
            set
            {
                _bus = value;
            }
        }
        #endregion

        private string _device = string.Empty;
        private string _function = string.Empty;
        private string _componentID = string.Empty;
        private string _display = string.Empty;

        /// <summary>
        /// Device
        /// </summary>
        public string Device
        {
            get
            {
                return _device;
            }
            set
            {
                _device = value;
            }
        }
        /// <summary>
        /// Function
        /// </summary>
        public string Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }
        /// <summary>
        /// ComponentID
        /// </summary>
        public string ComponentID
        {
            get
            {
                return _componentID;
            }
            set
            {
                _componentID = value;
            }
        }
        /// <summary>
        /// Display
        /// </summary>
        public string Display
        {
            get
            {
                return _display;
            }
            set
            {
                _display = value;
            }
        }

        /// <summary>
        /// For devices built by GetSystemDevices these hold an empty string when the attribute is
        /// missing, because GetAttributeValue returns empty rather than null; GetDevice compares
        /// them ignoring case.
        /// </summary>
        private string _vendorId = string.Empty;
        private string _deviceId = string.Empty;
        private string _subVendorId = string.Empty;
        private string _subDeviceId = string.Empty;

        /// <summary>
        /// Device Vendor ID
        /// </summary>
        public string VendorID
        {
            get
            {
                return _vendorId;
            }
            set
            {
                _vendorId = value;
            }
        }
        /// <summary>
        /// Device ID
        /// </summary>
        public string DeviceID
        {
            get
            {
                return _deviceId;
            }
            set
            {
                _deviceId = value;
            }
        }
        /// <summary>
        /// Device SubDevice ID
        /// </summary>
        public string SubDeviceID
        {
            get
            {
                return _subDeviceId;
            }
            set
            {
                _subDeviceId = value;
            }
        }
        /// <summary>
        /// Device SubVendor ID
        /// </summary>
        public string SubVendorID
        {
            get
            {
                return _subVendorId;
            }
            set
            {
                _subVendorId = value;
            }
        }

        private string _componentInstance = string.Empty;

        public string ComponentInstance
        {
            get
            {
                return _componentInstance;
            }
            set
            {
                _componentInstance = value;
            }
        }
    }

    /// <summary>
    /// Text wrapper whose setter guarantees Text is never null.
    /// </summary>
    public class InvColDisplay
    {
        private string _text = string.Empty;

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                // Null becomes an empty string, so readers can call string methods on Text without
                // a null check.
                if (value == null)
                {
                    _text = string.Empty;
                    return;
                }
                _text = value;
            }
        }
    }

    public class InvColOperatingSystem
    {
        /// <summary>
        /// A list of displays, unlike the single DMDisplay on devices and applications; it starts
        /// empty.
        /// </summary>
        private List<InvColDisplay> _dmDisplay = new List<InvColDisplay>();
        private string _code = string.Empty;
        private string _vendor = string.Empty;
        private string _arch = string.Empty;
        private string _majorVersion = string.Empty;
        private string _minorVersion = string.Empty;
        private string _spMajorVersion = string.Empty;
        private string _spMinorVersion = string.Empty;
        private string _buildNumber = string.Empty;

        public List<InvColDisplay> DMDisplays { get { return _dmDisplay; } set { _dmDisplay = value; } }
        public string Code
        {
            get
            {
                return _code;
            }
            set
            {
                _code = value;
            }
        }

        /// <summary>
        /// Operating System Vendor name.
        /// </summary>
        public string Vendor
        {
            get
            {
                return _vendor;
            }
            set
            {
                _vendor = value;
            }
        }
        /// <summary>
        /// Operating System architecture. i.e. x86, x64
        /// </summary>
        public string Arch
        {
            get
            {
                return _arch;
            }
            set
            {
                _arch = value;
            }
        }
        /// <summary>
        /// Operating System version i.e 6.1
        /// </summary>
        public string MajorVersion
        {
            get
            {
                return _majorVersion;
            }
            set
            {
                _majorVersion = value;
            }
        }

        public string MinorVersion
        {
            get
            {
                return _minorVersion;
            }
            set
            {
                _minorVersion = value;
            }
        }
        /// <summary>
        /// Joins the two parts with a dot, e.g. MajorVersion "6" and MinorVersion "1" give "6.1".
        /// If a part is null, which happens when the attribute was missing, string.Format writes it
        /// as empty, giving for example "6.".
        /// </summary>
        public string Version
        {
            get
            {
                return string.Format("{0}.{1}", MajorVersion, MinorVersion);
            }
        }
        /// <summary>
        /// Service Pack major version
        /// </summary>
        public string SPMajorVersion
        {
            get
            {
                return _spMajorVersion;
            }
            set
            {
                _spMajorVersion = value;
            }
        }
        /// <summary>
        /// Service pack minor version.
        /// </summary>
        public string SPMinorVersion
        {
            get
            {
                return _spMinorVersion;
            }
            set
            {
                _spMinorVersion = value;
            }
        }

        /// <summary>
        /// Operating sytem build number
        /// </summary>
        public string BuildNumber
        {
            get
            {
                return _buildNumber;
            }
            set
            {
                _buildNumber = value;
            }
        }
    }

    public class InvColSystem
    {
        private string _systemID = string.Empty;
        public string SystemID
        {
            get
            {
                return _systemID;
            }
            set
            {
                // GetSystemInfo passes the explicit string cast of the systemID attribute, which
                // is null when the attribute is absent; here that becomes an empty SystemID.
                if (value == null)
                {
                    _systemID = string.Empty;
                    return;
                }
                _systemID = value;
            }
        }
    }

    /// <summary>
    /// Read-only view of a parsed inventory. The three cached results are built lazily and share
    /// _sync, so concurrent first calls build each object once.
    /// </summary>
    public class ScanInventory
    {
        #region Local Private Constants

        #region Normal Constants

        /// <summary>
        /// Architecture used when the OperatingSystem element has no osArch attribute or an empty
        /// one.
        /// </summary>
        private const string X86 = "x86";
        private const string X64 = "x64";

        #endregion Normal Constants

        #region XML Schema (Read-only) Attributes

        /// <summary>
        /// Attribute read from every Device element; GetDevice and IsComponentID look devices up by
        /// it.
        /// </summary>
        private const string ATTR_COMPONENT_ID = "componentID";

        private const string ATTR_APP_COMPONENT_TYPE = "componentType";
        private const string ATTR_APP_VERSION =	"version";
        private const string ATTR_APP_PACKAGE_VERSION =	"packageVersion";

        private const string ATTR_VENDOR_ID =	"vendorID";
        private const string ATTR_SUBVENDOR_ID =	"subVendorID";
        private const string ATTR_DEVICE_ID = "deviceID";
        private const string ATTR_SUBDEVICE_ID = "subDeviceID";

        private const string ATTR_DISPLAY = "display";

        private const string ATTR_SYSTEM_ID =	"systemID";

        private const string ATTR_OS_VENDER =	"osVendor";
        private const string ATTR_OS_ARCHITECTURE =	"osArch";
        private const string ATTR_OS_VER_MAJOR =	"majorVersion";
        private const string ATTR_OS_VER_MINOR =	"minorVersion";
        private const string ATTR_OS_SP_VER_MAJOR =	"spMajorVersion";
        private const string ATTR_OS_SP_VER_MINOR =	"spMinorVersion";
        private const string ATTR_OS_BUILD_NUMBER =	"buildNumber";

        /// <summary>
        /// Read from the root element by GetTimeStamp.
        /// </summary>
        private const string ATTR_TIMESTAMP = "timeStamp";

        #endregion XML Schema (Read-only) Attributes

        #region XML Schema (Read-only) Element Names

        /// <summary>
        /// Root element name that the constructor and IsICDataInvalid require before anything else
        /// is read.
        /// </summary>
        private const string ELM_DOC_ROOT = "SVMInventory";

        private const string ELM_DISPLAY = "Display";

        private const string ELM_DEVICE = "Device";
        private const string ELM_SYSTEM = "System";
        private const string ELM_APPLICATION = "Application";
        private const string ELM_OS = "OperatingSystem";

        #endregion XML Schema (Read-only) Attributes

        #endregion Local Private Constants

        #region Local Private Members
        /// <summary>
        /// Set once in the constructor and only read afterwards; every getter navigates from its
        /// root element.
        /// </summary>
        private XDocument _inventoryXDoc;

        // Cache frequently accessed and static data elements
        private InvColOperatingSystem _operatingSystemInfo;
        /// <summary>
        /// Caches for the parsed objects; null means the matching Get method has not yet succeeded.
        /// </summary>
        private InvColSystem _systemInfo;
        private List<InvColDevice> _systemDevices;

        /// <summary>
        /// The single lock shared by the three builder methods, so they check and fill the caches
        /// one at a time.
        /// </summary>
        private object _sync = new object();
        #endregion Local Private Members

        #region Constructor
        /// <summary>
        /// Initializes an instance of the <see cref="ScanInventory"/> class.
        /// </summary>
        /// <param name="inventoryXml">Scan inventory file XML text</param>
        public ScanInventory(string inventoryXml)
        {
            // Both a parse failure (null or malformed text) and the missing-root exception thrown
            // inside this try are caught below. The root-node message therefore ends up as the
            // InnerException of the "invalid or corrupt" ApplicationException.
            try
            {
                // Read the ICEngine inventory data
                _inventoryXDoc = XDocument.Parse(inventoryXml);

                // If we don't find the root node, that document isn't ICEngine inventory
                if (_inventoryXDoc.Element(ELM_DOC_ROOT) == null)
                {
                    throw new ApplicationException("Inventory missing or incorrect root node");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory XML data is invalid or corrupt", ex);
            }
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Every time an inventory is gathered it contains system id information.
        /// </summary>
        /// <returns>Returns <see cref="InvColSystem"/> which has the system id tag. Example: <System systemID="0408" /></returns>
        public InvColSystem GetSystemInfo()
        {
            try
            {
                // The null check and the assignment of the cache happen under the same lock, so
                // two threads cannot both build and store an object.
                lock (_sync)
                {
                    if (_systemInfo != null)
                        return _systemInfo;
                    // The root element is known to exist because the constructor rejected
                    // documents without it.
                    var xElement = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_SYSTEM);
                    if (xElement == null)
                        throw new ApplicationException(string.Format("Missing {0} node", ELM_SYSTEM));

                    var svelm = new InvColSystem();
                    // The explicit cast yields null for a missing attribute rather than throwing;
                    // the SystemID setter turns that null into empty.
                    svelm.SystemID = (string)xElement.Attribute(ATTR_SYSTEM_ID);

                    _systemInfo = svelm;
                    return svelm;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // The "Missing System node" exception thrown above is wrapped here as well, so
                // callers always see this message, with the specific cause as InnerException.
                throw new ApplicationException("Inventory missing or corrupt system info data", ex);
            }
        }

        /// <summary>
        /// Gets basic operating system infromation from the ic inventory
        /// </summary>
        /// <returns>The current OS version of the system as derived by Windows</returns>
        public InvColOperatingSystem GetOperatingSystemInfo()
        {
            try
            {
                lock (_sync)
                {
                    if (_operatingSystemInfo != null)
                        return _operatingSystemInfo;
                    var xElement = _inventoryXDoc.Element(ELM_DOC_ROOT).Element(ELM_OS);
                    if (xElement == null)
                        throw new ApplicationException(string.Format("Missing {0} node", ELM_OS));

                    var osElm = new InvColOperatingSystem();
                    // Get the attributes for the OS
                    osElm.Vendor = (string)xElement.Attribute(ATTR_OS_VENDER);
                    // Defaulting: a missing osArch attribute or osArch="" yields "x86", while
                    // osArch="x64" is kept as written.
                    var systemArchitecture = (string)xElement.Attribute(ATTR_OS_ARCHITECTURE);
                    if (string.IsNullOrEmpty(systemArchitecture))
                    {
                        systemArchitecture = X86;
                    }
                    osElm.Arch = systemArchitecture;
                    // These casts give null for missing attributes, and these setters do not
                    // replace null, so a missing version or build attribute leaves the property
                    // null. Device parsing, by contrast, uses GetAttributeValue and yields empty.
                    osElm.MajorVersion = (string)xElement.Attribute(ATTR_OS_VER_MAJOR);
                    osElm.MinorVersion = (string)xElement.Attribute(ATTR_OS_VER_MINOR);
                    osElm.SPMajorVersion = (string)xElement.Attribute(ATTR_OS_SP_VER_MAJOR);
                    osElm.SPMinorVersion = (string)xElement.Attribute(ATTR_OS_SP_VER_MINOR);
                    osElm.BuildNumber = (string)xElement.Attribute(ATTR_OS_BUILD_NUMBER);

                    _operatingSystemInfo = osElm;

                    return osElm;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt OS data", ex);
            }
        }

        /// <summary>
        /// Gets system device inventory items
        /// </summary>
        /// <returns>Returns the list of devices defined in the existing system inventory</returns>
        public List<InvColDevice> GetSystemDevices()
        {
            try
            {
                lock (_sync)
                {
                    if (_systemDevices != null)
                        return _systemDevices;
                    // Elements returns the Device elements that are direct children of the root,
                    // in document order.
                    var devices = _inventoryXDoc.Element(ELM_DOC_ROOT).Elements(ELM_DEVICE);
                    if (devices == null)
                    {
                        throw new ApplicationException(string.Format("Missing {0} nodes", ELM_DEVICE));
                    }
                    // An inventory with zero Device elements is treated as corrupt, so a
                    // successful call always returns at least one device.
                    if (devices.Count() == 0)
                    {
                        throw new ApplicationException(string.Format("Missing {0} nodes", ELM_DEVICE));
                    }

                    var sysDevices = new List<InvColDevice>();

                    foreach (var instDevices in devices)
                    {
                        // Each Device element becomes a new InvColDevice. Attributes are read
                        // through GetAttributeValue, so absent ones are empty strings.
                        var instDevice = new InvColDevice();
                        instDevice.DeviceApplications = new List<InvColApplication>();

                        // All Components
                        instDevice.ComponentID = GetAttributeValue(instDevices, ATTR_COMPONENT_ID);

                        // Device specifics
                        instDevice.VendorID = GetAttributeValue(instDevices, ATTR_VENDOR_ID);
                        instDevice.SubVendorID = GetAttributeValue(instDevices, ATTR_SUBVENDOR_ID);
                        instDevice.DeviceID = GetAttributeValue(instDevices, ATTR_DEVICE_ID);
                        instDevice.SubDeviceID = GetAttributeValue(instDevices, ATTR_SUBDEVICE_ID);

                        instDevice.Display = GetAttributeValue(instDevices, ATTR_DISPLAY);

                        // Only direct Application children are read. A device with none keeps the
                        // empty list assigned above.
                        var applications = instDevices.Elements(ELM_APPLICATION);
                        if (applications != null)
                        {
                            foreach (var instApp in applications)
                            {
                                var app = new InvColApplication();
                                // Device applications specifics
                                app.ComponentType = GetAttributeValue(instApp, ATTR_APP_COMPONENT_TYPE);
                                app.PackageVersion = GetAttributeValue(instApp, ATTR_APP_PACKAGE_VERSION);
                                app.Version = GetAttributeValue(instApp, ATTR_APP_VERSION);
                                app.Display = GetAttributeValue(instApp, ATTR_DISPLAY);

                                instDevice.DeviceApplications.Add(app);
                            }
                        }

                        // Add the device to the being created list of devices                
                        sysDevices.Add(instDevice);
                    }

                    // Cache off this data we just parsed
                    _systemDevices = sysDevices;
                    // The cached list instance itself is returned, so items a caller adds or
                    // removes are seen by later calls and by GetDevice and IsComponentID.
                    return sysDevices;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException("Inventory missing or corrupt system device data", ex);
            }
        }

        /// <summary>
        /// Gets the system Id
        /// </summary>
        /// <returns>Returns the OEM system identification information</returns>
        public string GetSystemID()
        {
            // GetSystemInfo either fills _systemInfo or throws, so the dereference below runs only
            // after the cache is set.
            if (_systemInfo == null)
            {
                GetSystemInfo();
            }

            return _systemInfo.SystemID;
        }

        /// <summary>
        /// Gets the time stamp.
        /// </summary>
        /// <returns>a DateTime object that represents the time when the system was inventoried.</returns>
        public DateTime GetTimeStamp()
        {
            // The root is guaranteed by the constructor; a missing timeStamp attribute gives an
            // empty string, which TryParse rejects.
            var rootElm = _inventoryXDoc.Element(ELM_DOC_ROOT);
            var invTimeStamp = GetAttributeValue(rootElm, ATTR_TIMESTAMP);

            DateTime timeStamp;
            // TryParse uses the current culture. When the text is missing or unparseable, the
            // method returns the current local time instead of failing, so a caller cannot tell a
            // real timestamp from a substituted one.
            if (!DateTime.TryParse(invTimeStamp, out timeStamp))
            {
                // Since a time was not adequately found, base it on the current time
                return DateTime.Now;
            }
            return timeStamp;
        }

        /// <summary>
        /// Override the text value for this inventory
        /// </summary>
        /// <returns>Inventory data as an XML string</returns>
        public override string ToString()
        {
            // SaveOptions.None re-serializes the parsed document with indentation, so the output
            // can differ in whitespace from the text passed to the constructor.
            return _inventoryXDoc.ToString(SaveOptions.None);
        }

        /// <summary>
        /// This loads the _systemDevices cache when it is empty. A matching componentID wins;
        /// otherwise vendor and device ids are required.
        /// </summary>
        public InvColDevice GetDevice(string deviceID, string subDeviceID, string subVendorID, string vendorID, string componentID)
        {
            // Fills the device cache if needed; GetSystemDevices throws if the inventory has no
            // devices.
            if (_systemDevices == null)
            {
                GetSystemDevices();
            }

            // First pass: an ordinal, case-sensitive match on ComponentID. The first device in
            // document order wins, and the hardware ids are ignored.
            if (!string.IsNullOrWhiteSpace(componentID))
            {
                // First search for the device based on the component id in the device entries
                foreach (var instDevice in _systemDevices)
                {
                    if (!string.IsNullOrWhiteSpace(instDevice.ComponentID) && string.Equals(instDevice.ComponentID,componentID))
                    {
                        return instDevice;       
                    }
                }
            }

            // Without both a device id and a vendor id there is nothing to match in the second
            // pass, so the result is null.
            if (string.IsNullOrWhiteSpace(deviceID) || string.IsNullOrWhiteSpace(vendorID))
                return null;

            #region Contracted (incomplete) Search
            // Second pass: vendor and device ids must match ignoring case. Each sub id matches if
            // it is equal ignoring case, or if the caller passed null, empty or "*". For example,
            // subVendorID "*" and subDeviceID "" return the first device whose vendor and device
            // ids match, whatever its sub ids are.
            foreach (var instDevice in _systemDevices)
            {
                // Parsed devices never hold null sub ids, because GetAttributeValue returns empty
                // strings, so this test only matters for devices a caller put into the cached
                // list.
                if (instDevice.SubVendorID != null && instDevice.SubDeviceID != null)
                {
                    if (instDevice.VendorID.Equals(vendorID, StringComparison.OrdinalIgnoreCase)
                    && instDevice.DeviceID.Equals(deviceID, StringComparison.OrdinalIgnoreCase))
                    {
                        if (instDevice.SubVendorID.Equals(subVendorID, StringComparison.OrdinalIgnoreCase)
                        || string.IsNullOrEmpty(subVendorID) || subVendorID == "*")
                        {
                            if (instDevice.SubDeviceID.Equals(subDeviceID, StringComparison.OrdinalIgnoreCase)
                            || string.IsNullOrEmpty(subDeviceID) || subDeviceID == "*")
                            {
                                return instDevice;
                            }
                        }
                    }
                }
            }
            #endregion Contracted (incomplete) Search

            // No device passed either pass.
            return null;
        }

        /// <summary>
        /// Reports whether any cached device has the given component id, comparing after
        /// lowercasing both sides, so "ABC" matches "abc". This differs from GetDevice, whose
        /// component id match is case-sensitive. A null or empty id returns false without loading
        /// the devices.
        /// </summary>
        public bool IsComponentID(string cID)
        {
            try
            {
                bool ret = false;

                if (string.IsNullOrEmpty(cID))
                {
                    return ret;
                }

                if (_systemDevices == null)
                {
                    GetSystemDevices();
                }

                foreach (var instDevice in _systemDevices)
                {
                    if (instDevice.ComponentID.ToLower() == cID.ToLower())
                    {
                        ret = true;
                        break;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // Rethrows unchanged, so a failure from GetSystemDevices arrives already wrapped
                // in its ApplicationException.
                throw;
            }
        }

        /// <summary>
        /// Static because IsICDataInvalid is static; it records which required element was missing.
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(ScanInventory));
        
        /// <summary>
        /// Returns true when the file lacks the root, the System element, the OperatingSystem
        /// element, or any Device element, checked in that order. Returns false when all are
        /// present. Attributes are not checked. Load or parse errors are thrown as
        /// ApplicationException naming the file.
        /// </summary>
        public static bool IsICDataInvalid(string inventoryXmlFile)
        {
            var xmlDoc = new XmlDocument();
            // A null resolver keeps the XmlDocument from fetching external resources, such as DTDs
            // or entities, while loading.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(inventoryXmlFile);
                // The loaded XmlDocument is re-serialized and parsed again as an XDocument, so the
                // checks below use the same LINQ to XML navigation as the instance methods.
                XDocument inventoryXDoc = XDocument.Parse(xmlDoc.InnerXml);
                // If we don't find the root node, that document isn't ICEngine inventory
                if (inventoryXDoc.Element(ELM_DOC_ROOT) == null)
                {
                    Logger.Info("Inventory missing or incorrect root node");
                    return true;
                }

                if (inventoryXDoc.Element(ELM_DOC_ROOT)?.Element(ELM_SYSTEM) == null)
                {
                    Logger.Info(string.Format("Missing {0} node", ELM_SYSTEM));
                    return true;
                }

                if(inventoryXDoc.Element(ELM_DOC_ROOT)?.Element(ELM_OS) == null)
                {
                    Logger.Info(string.Format("Missing {0} node", ELM_OS));
                    return true;
                }

                // The left side is never true, because Elements returns a sequence and not null.
                // In the right side, Any() is false for no devices, and !false == true is true, so
                // this branch is taken exactly when there are zero Device elements.
                if (inventoryXDoc.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE) == null || !inventoryXDoc.Element(ELM_DOC_ROOT)?.Elements(ELM_DEVICE).Any() == true)
                {
                    Logger.Info(string.Format("Missing {0} nodes", ELM_DEVICE));
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw new ApplicationException(string.Format("Invalid inventory data found {0}", inventoryXmlFile), ex);
            }
        }
        #endregion Public Methods        

        #region Local Private Methods

        /// <summary>
        /// Gets an attribute from an element, or empty when not found
        /// </summary>
        /// <param name="elem">XML element to find the attribute on</param>
        /// <param name="attribute">Attribute to look for</param>
        /// <returns>String value of value or empty if not found</returns>
        private string GetAttributeValue(XElement elem, string attribute)
        {
            // Returns an empty string when the attribute name is null or empty, when the element
            // is null, or when the element lacks that attribute; otherwise it returns the
            // attribute's text. It therefore never returns null.
            try
            {
                string value = string.Empty;

                if (attribute == null || string.IsNullOrEmpty(attribute.ToString()))
                {
                    return value;
                }

                // HasAttributes is checked before looking the attribute up, so an element without
                // attributes never reaches the Value read.
                if (elem != null && elem.HasAttributes && elem.Attribute(attribute) != null)
                {
                    value = elem.Attribute(attribute).Value;
                }

                return value;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                throw;
            }
        }

        #endregion Local Private Methods
    }
}
