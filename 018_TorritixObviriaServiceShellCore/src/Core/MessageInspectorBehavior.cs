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
            endpointDispatcher.DispatchRuntime.MessageInspectors.Add(_Inspector);
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) { }
        public void Validate(ServiceEndpoint endpoint) { }
    }
}
