/*
 * Endpoint behavior whose only effect is to register the supplied client message inspector in the
 * client runtime when the behavior is applied to a client endpoint. The dispatch, binding and
 * validation hooks do nothing, so it has no effect on service endpoints.
 */
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace SimHub.SHSerialPortRemote
{
    class InspectorBehavior : IEndpointBehavior
    {
        private readonly IClientMessageInspector _inspector;

        public InspectorBehavior(IClientMessageInspector inspector)
        {
            _inspector = inspector;
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, System.ServiceModel.Channels.BindingParameterCollection bindingParameters) { }
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }
        public void Validate(ServiceEndpoint endpoint) { }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            clientRuntime.ClientMessageInspectors.Add(_inspector);
        }
    }
}
