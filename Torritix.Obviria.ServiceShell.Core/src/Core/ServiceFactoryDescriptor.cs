using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// What a client needs to reach a loaded module: its registration token and the endpoint
    /// address of each contract, by the contract's full type name.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ServiceFactoryDescriptor
    {
        [DataMember]
        public Guid Token { get; private set; }

        [DataMember]
        public IDictionary<string, string> TypeToEndpointMap { get; private set; }

        public static ServiceFactoryDescriptor Create()
        {
            return new ServiceFactoryDescriptor { Token = Guid.NewGuid(), TypeToEndpointMap = new Dictionary<string, string>() };
        }
    }
}
