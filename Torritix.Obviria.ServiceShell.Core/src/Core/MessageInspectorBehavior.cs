/*
 * An endpoint behavior that adds a given dispatch message inspector on the service side. When
 * binding parameters are gathered, it replaces the data contract serializer behavior of each
 * operation that declares known types. The replacement hands those known types to every serializer
 * it creates. The client-side and validation hooks do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// Adds a message inspector to the endpoint's dispatcher.
    /// </summary>
    public sealed class MessageInspectorBehavior : IEndpointBehavior
    {
        private readonly IDispatchMessageInspector _Inspector;

        public MessageInspectorBehavior(IDispatchMessageInspector inspector)
        {
            _Inspector = inspector;
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            // Every message dispatched on this endpoint passes through this single inspector
            // instance.
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(_Inspector);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            AddServiceKnownTypes(endpoint.Contract);
        }

        /// <summary>
        /// Mono's WCF gives an operation's known types ([ServiceKnownType]) only to asynchronous
        /// operations: each operation's serializer is given them here (service side) and in
        /// ServiceFactoryPool (client side).
        /// </summary>
        internal static void AddServiceKnownTypes(ContractDescription contract)
        {
            // Operations without known types keep their serializer behavior; the type check below
            // stops a second call, from the client side or another endpoint, from wrapping again.
            foreach (OperationDescription operation in contract.Operations.Where(operation => operation.KnownTypes.Count > 0))
            {
                var serializerBehavior = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
                if (!(serializerBehavior is KnownTypesSerializerBehavior))
                {
                    // Removing the old behavior first leaves exactly one serializer behavior on
                    // the operation.
                    operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                    operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
                }
            }
        }

        private sealed class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
        {
            private readonly OperationDescription _Operation;

            public KnownTypesSerializerBehavior(OperationDescription operation) : base(operation)
            {
                _Operation = operation;
            }

            public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
            {
                // Union keeps the caller's types and adds the operation's without duplicates:
                // caller types {A} and operation types {A, B} give {A, B}.
                return base.CreateSerializer(type, name, ns, knownTypes.Union(_Operation.KnownTypes).ToList());
            }

            public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
            {
                // The XmlDictionaryString overload merges the same way, so both ways of creating a
                // serializer see the known types.
                return base.CreateSerializer(type, name, ns, knownTypes.Union(_Operation.KnownTypes).ToList());
            }
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
