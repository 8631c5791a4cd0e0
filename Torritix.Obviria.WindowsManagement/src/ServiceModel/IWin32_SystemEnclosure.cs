/*
 * A WCF service contract that exposes the system enclosures through one operation.
 */
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    /// <summary>
    /// The machine's enclosures (Win32_SystemEnclosure).
    /// </summary>
    [ServiceContract]
    public interface IWin32_SystemEnclosure
    {
        /// <summary>
        /// The result is an array of models, while the BIOS contract returns just one.
        /// </summary>
        [OperationContract]
        Win32_SystemEnclosureModel[] Get();
    }
}
