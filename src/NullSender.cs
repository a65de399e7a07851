/*
 * Accepts every send, synchronous or asynchronous, and returns without doing anything with the
 * message. Opening, closing and aborting do nothing either. GenericTransportBindingElement creates
 * it whenever a client asks for an output channel.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// An output channel for a transport that has nowhere to send: what it is sent is dropped.
    /// </summary>
    public class NullSender : ChannelBase, IOutputChannel
    {
        public EndpointAddress RemoteAddress { get; set; }

        public Uri Via { get; set; }

        public void Send(Message message)
        {
        }

        public void Send(Message message, TimeSpan timeout)
        {
        }

        public IAsyncResult BeginSend(Message message, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => Send(message), callback, state);
        }

        public IAsyncResult BeginSend(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            // The timeout is ignored because the send has nothing to wait on; EndSend has no
            // exception to rethrow.
            return BeginSend(message, callback, state);
        }

        public void EndSend(IAsyncResult result)
        {
            ChannelOperations.End(result);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override void OnClose(TimeSpan timeout)
        {
        }

        protected override void OnAbort()
        {
        }
    }
}
