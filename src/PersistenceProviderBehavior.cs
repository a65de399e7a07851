/*
 * Carries a ChannelPersistenceProvider into the binding parameters of the endpoint it is added to,
 * and changes nothing at the client or dispatcher runtime. FeedWatch adds it to its client or
 * service endpoint when a state file is given.
 */
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Nordetra.ServiceModel.Behaviors
{
    /// <summary>
    /// Puts a persistence provider among an endpoint's binding parameters, where the channels
    /// that keep state find it.
    /// </summary>
    public class PersistenceProviderBehavior : IEndpointBehavior
    {
        public PersistenceProviderBehavior(ChannelPersistenceProvider persistenceProvider)
        {
            PersistenceProvider = persistenceProvider;
        }

        public ChannelPersistenceProvider PersistenceProvider { get; private set; }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
            // The behavior adds itself, not the provider, so a channel looks for a
            // PersistenceProviderBehavior and reads PersistenceProvider from it.
            bindingParameters.Add(this);
        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }
    }
}
