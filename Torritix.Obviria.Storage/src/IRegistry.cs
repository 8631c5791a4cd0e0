using System.ServiceModel;
using Microsoft.Win32;

namespace Torritix.Obviria.Storage
{
    /// <summary>
    /// Access to the machine's registry through the service ("Storage.Principal" module), so that
    /// clients without elevated rights can read and write the protected keys.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(string[]))]
    public interface IRegistry
    {
        [OperationContract]
        object GetValue(string compositePath, object defaultValue);

        [OperationContract]
        void SetValue(string compositePath, object value, RegistryValueKind valueKind);

        [OperationContract]
        void DeleteValue(string compositePath);
    }
}
