/*
 * WCF contract with a single operation that returns the machine's manufacturer and model;
 * Win32_ComputerSystem implements it.
 */
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    /// <summary>
    /// The machine (Win32_ComputerSystem).
    /// </summary>
    [ServiceContract]
    public interface IComputerSystem
    {
        [OperationContract]
        ComputerSystemModel Get();
    }
}
