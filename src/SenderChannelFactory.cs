/*
 * Creates each channel by calling the function it was given with the endpoint address and the via
 * URI, and leaves the channel's setup to that function. GenericTransportBindingElement supplies
 * functions for request channels and for output channels. Opening the factory does nothing, and
 * its asynchronous form runs that as a task.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// Factory of a transport's sending channels, each made by the given function for its target.
    /// </summary>
    class SenderChannelFactory<TChannel> : ChannelFactoryBase<TChannel>
    {
        private readonly Func<EndpointAddress, Uri, TChannel> _createChannel;

        public SenderChannelFactory(BindingContext context, Func<EndpointAddress, Uri, TChannel> createChannel)
            : base(context.Binding)
        {
            _createChannel = createChannel;
        }

        /// <summary>
        /// Every call makes a new channel through the function; nothing is kept here to reuse.
        /// </summary>
        protected override TChannel OnCreateChannel(EndpointAddress address, Uri via)
        {
            return _createChannel(address, via);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => OnOpen(timeout), callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            ChannelOperations.End(result);
        }
    }
}
