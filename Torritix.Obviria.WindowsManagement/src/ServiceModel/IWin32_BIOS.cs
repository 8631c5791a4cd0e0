/*
 * A WCF service contract that exposes the BIOS through one operation.
 */
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    /// <summary>
    /// The BIOS (Win32_BIOS).
    /// </summary>
    [ServiceContract]
    public interface IWin32_BIOS
    {
        /// <summary>
        /// Returns a single model rather than an array.
        /// </summary>
        [OperationContract]
        Win32_BIOSModel Get();
    }
}
