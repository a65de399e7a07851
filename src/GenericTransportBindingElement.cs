/*
 * Builds a transport's channel layer from three channel types that a subclass supplies. Services
 * get a listener whose single receiver comes from CreateReceiver, while clients get a factory that
 * makes request channels through CreateRequester or output channels as new TSender instances.
 * Every channel made passes through handOn, which gives it the context's binding parameters and
 * credentials manager when it implements IBindingParameters or ICredentials.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// A transport made of three channels: a polling receiver for services, a request sender for
    /// clients, and a one-way sender.
    /// </summary>
    public abstract class GenericTransportBindingElement<TSender, TReceiver, TRequester> : TransportBindingElement
        where TSender : NullSender, new()
        where TReceiver : PollingOneWayReceiver
        where TRequester : EntityRequestSender
    {
        public override string Scheme
        {
            get { return "http"; }
        }

        public abstract TReceiver CreateReceiver();

        public abstract TRequester CreateRequester();

        public override bool CanBuildChannelListener<TChannel>(BindingContext context)
        {
            // Only the input shape is offered to services, so a contract that needs request-reply
            // or duplex channels cannot be hosted on this binding.
            return typeof(TChannel) == typeof(IInputChannel);
        }

        public override bool CanBuildChannelFactory<TChannel>(BindingContext context)
        {
            return typeof(TChannel) == typeof(IRequestChannel) || typeof(TChannel) == typeof(IOutputChannel);
        }

        public override IChannelListener<TChannel> BuildChannelListener<TChannel>(BindingContext context)
        {
            if (!CanBuildChannelListener<TChannel>(context))
            {
                throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name);
            }
            // The listener calls this with its own URI, so the receiver's LocalAddress is the
            // listen address, which Dispatch then writes into the To header of each message.
            return (IChannelListener<TChannel>)new ReceiverChannelListener(context, uri =>
            {
                var receiver = CreateReceiver();
                receiver.LocalAddress = new EndpointAddress(uri);
                return handOn(receiver, context);
            });
        }

        public override IChannelFactory<TChannel> BuildChannelFactory<TChannel>(BindingContext context)
        {
            if (typeof(TChannel) == typeof(IRequestChannel))
            {
                // Request channels come from the subclass, which can set them up as it needs;
                // output channels are plain TSender instances, which is why TSender needs a
                // parameterless constructor.
                return (IChannelFactory<TChannel>)new SenderChannelFactory<IRequestChannel>(context, (address, via) =>
                {
                    var requester = CreateRequester();
                    requester.RemoteAddress = address;
                    requester.Via = via;
                    return handOn(requester, context);
                });
            }
            if (typeof(TChannel) == typeof(IOutputChannel))
            {
                return (IChannelFactory<TChannel>)new SenderChannelFactory<IOutputChannel>(context, (address, via) =>
                    handOn(new TSender { RemoteAddress = address, Via = via }, context));
            }
            throw new ArgumentException("Unsupported channel type: " + typeof(TChannel).Name);
        }

        /// <summary>
        /// Hands the context's binding parameters, and the credentials among them, to a channel
        /// that takes them.
        /// </summary>
        private static TChannel handOn<TChannel>(TChannel channel, BindingContext context)
        {
            // The context's collection itself is handed on, so a behavior that added itself to it,
            // such as PersistenceProviderBehavior, can be found there by the channel.
            var parameters = channel as IBindingParameters;
            if (parameters != null)
            {
                parameters.BindingParameters = context.BindingParameters;
            }
            var credentials = channel as ICredentials;
            if (credentials != null)
            {
                // Find returns null when no credentials manager was added, so a channel can
                // receive null here.
                credentials.Credentials = context.BindingParameters.Find<SecurityCredentialsManager>();
            }
            return channel;
        }
    }
}
