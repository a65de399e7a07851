/*
 * Lets a ServiceHost accept channels on a transport where one input channel carries all traffic.
 * The first accept calls the given function with the listen URI and returns the receiver it makes.
 * Later accepts and waits block on an event until the listener closes or aborts or the timeout
 * passes, then answer null or false. Open does nothing, and the asynchronous forms run the
 * synchronous ones as tasks.
 */
using System;
using System.ServiceModel.Channels;
using System.Threading;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// Listener of a polling transport: it hands out one receiver, which serves the listener's
    /// life, and a further accept waits until the listener closes.
    /// </summary>
    class ReceiverChannelListener : ChannelListenerBase<IInputChannel>
    {
        private readonly Uri _uri;
        private readonly Func<Uri, IInputChannel> _createReceiver;
        private readonly ManualResetEvent _closed = new ManualResetEvent(false);
        /// <summary>
        /// Zero until the first accept; Interlocked.Exchange sets it to one, so two accepts racing
        /// each other still create only one receiver.
        /// </summary>
        private int _accepted;

        public ReceiverChannelListener(BindingContext context, Func<Uri, IInputChannel> createReceiver)
            : base(context.Binding)
        {
            // The listen URI is the base address with the relative address resolved against it, as
            // the Uri constructor resolves them.
            _uri = new Uri(context.ListenUriBaseAddress, context.ListenUriRelativeAddress);
            _createReceiver = createReceiver;
        }

        public override Uri Uri
        {
            get { return _uri; }
        }

        protected override IInputChannel OnAcceptChannel(TimeSpan timeout)
        {
            if (Interlocked.Exchange(ref _accepted, 1) == 0)
            {
                return _createReceiver(_uri);
            }
            // The wait's result is not looked at: whether the listener closed or the timeout
            // passed, null is returned, so a second channel is never handed out.
            _closed.WaitOne(ChannelOperations.Milliseconds(timeout));
            return null;
        }

        protected override IAsyncResult OnBeginAcceptChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => OnAcceptChannel(timeout), callback, state);
        }

        protected override IInputChannel OnEndAcceptChannel(IAsyncResult result)
        {
            return ChannelOperations.End<IInputChannel>(result);
        }

        protected override bool OnWaitForChannel(TimeSpan timeout)
        {
            // Answers true only while the first channel is still to be accepted; after that it
            // blocks like a second accept and answers false.
            if (_accepted == 0)
            {
                return true;
            }
            _closed.WaitOne(ChannelOperations.Milliseconds(timeout));
            return false;
        }

        protected override IAsyncResult OnBeginWaitForChannel(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => OnWaitForChannel(timeout), callback, state);
        }

        protected override bool OnEndWaitForChannel(IAsyncResult result)
        {
            return ChannelOperations.End<bool>(result);
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        protected override void OnClose(TimeSpan timeout)
        {
            // Setting the event releases every accept and wait blocked above at once.
            _closed.Set();
        }

        protected override void OnAbort()
        {
            _closed.Set();
        }

        protected override IAsyncResult OnBeginOpen(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => OnOpen(timeout), callback, state);
        }

        protected override void OnEndOpen(IAsyncResult result)
        {
            ChannelOperations.End(result);
        }

        protected override IAsyncResult OnBeginClose(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => OnClose(timeout), callback, state);
        }

        protected override void OnEndClose(IAsyncResult result)
        {
            ChannelOperations.End(result);
        }
    }
}
