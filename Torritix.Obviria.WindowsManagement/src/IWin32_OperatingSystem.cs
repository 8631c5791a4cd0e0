using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// The running Windows (Win32_OperatingSystem), read on every call.
    /// </summary>
    [ServiceContract]
    public interface IWin32_OperatingSystem
    {
        [OperationContract]
        Win32_OperatingSystemModel Get();

        /// <summary>
        /// Only the named properties are read; the others keep their defaults.
        /// </summary>
        [OperationContract(Name = "GetSelected")]
        Win32_OperatingSystemModel Get(string[] selectedProperties);

        [OperationContract]
        void Reboot();
    }
}
