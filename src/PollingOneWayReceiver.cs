/*
 * Runs a background thread, started by OnOpen, that calls the subclass's OnPoll and then waits
 * Interval, over and over until the channel closes. Messages the subclass hands to Dispatch go
 * into a one-slot queue, and TryReceive, Receive and their Begin/End forms take them from it.
 * Polling and receiving meet only in that queue, so a slow receiver holds up the poll. Closing
 * cancels one token shared by the poll loop, Dispatch and TryReceive, which ends the waits on
 * either side.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using Nordetra.ServiceModel.Channels.Feed;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// An input channel that polls a source every Interval, from open to close, and hands what a
    /// poll dispatches to whoever receives on the channel.
    /// </summary>
    public abstract class PollingOneWayReceiver : ChannelBase, IInputChannel
    {
        // Holds one message: a second Dispatch waits until a receive has taken the first.
        private readonly BlockingCollection<Message> _messages = new BlockingCollection<Message>(1);
        /// <summary>
        /// This single token ends the wait between polls, a Dispatch blocked on a full queue, and a
        /// receive blocked on an empty one.
        /// </summary>
        private readonly CancellationTokenSource _closing = new CancellationTokenSource();
        private Thread _poller;

        public TimeSpan Interval { get; set; }

        public EndpointAddress LocalAddress { get; set; }

        protected abstract void OnPoll();

        /// <summary>
        /// Addresses the message to this channel and hands it to a receive; throws
        /// TimeoutException when none takes it within the timeout.
        /// </summary>
        protected void Dispatch(Message message, TimeSpan timeout)
        {
            message.Headers.To = LocalAddress.Uri;
            // A timeout at or above int.MaxValue milliseconds becomes Timeout.Infinite, so such a
            // Dispatch waits until a receive or a close; on close the cancelled token makes TryAdd
            // throw OperationCanceledException instead of returning false.
            if (!_messages.TryAdd(message, ChannelOperations.Milliseconds(timeout), _closing.Token))
            {
                throw new TimeoutException("No receive took the message within " + timeout);
            }
        }

        private void poll()
        {
            // The first poll runs at once on open, before any wait. WaitOne returns true when the
            // token is cancelled, which ends the loop, and false after a full Interval; with an
            // Interval of five seconds, polls come about every five seconds plus the time each
            // poll takes.
            do
            {
                try
                {
                    // An exception from OnPoll is traced and the loop goes on, so one failed poll
                    // does not stop the thread.
                    OnPoll();
                }
                catch (Exception e)
                {
                    Diag.Utility.Trace(TraceEventType.Error, 0, e, null, "PollingOneWayReceiver: the poll threw an exception.");
                }
            }
            while (!_closing.Token.WaitHandle.WaitOne(Interval));
        }

        public bool TryReceive(TimeSpan timeout, out Message message)
        {
            message = null;
            try
            {
                // On close the cancelled token makes TryTake throw; the catch turns that into true
                // with a null message, which is how an input channel reports that no more messages
                // will come.
                return _messages.TryTake(out message, ChannelOperations.Milliseconds(timeout), _closing.Token);
            }
            catch (OperationCanceledException)
            {
                // A closed channel gives no more messages.
                return true;
            }
        }

        public Message Receive(TimeSpan timeout)
        {
            Message message;
            // Receive throws only on timeout; after close it returns null, because TryReceive
            // answers true then.
            if (!TryReceive(timeout, out message))
            {
                throw new TimeoutException("No message arrived within " + timeout);
            }
            return message;
        }

        public Message Receive()
        {
            return Receive(DefaultReceiveTimeout);
        }

        public IAsyncResult BeginReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => Receive(timeout), callback, state);
        }

        public IAsyncResult BeginReceive(AsyncCallback callback, object state)
        {
            return BeginReceive(DefaultReceiveTimeout, callback, state);
        }

        public Message EndReceive(IAsyncResult result)
        {
            return ChannelOperations.End<Message>(result);
        }

        public IAsyncResult BeginTryReceive(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() =>
            {
                Message message;
                var received = TryReceive(timeout, out message);
                return Tuple.Create(received, message);
            }, callback, state);
        }

        public bool EndTryReceive(IAsyncResult result, out Message message)
        {
            var received = ChannelOperations.End<Tuple<bool, Message>>(result);
            message = received.Item2;
            return received.Item1;
        }

        public bool WaitForMessage(TimeSpan timeout)
        {
            // Spins, yielding now and then, until the queue holds a message; it takes nothing, so
            // the message stays there for the next receive.
            return SpinWait.SpinUntil(() => _messages.Count > 0, ChannelOperations.Milliseconds(timeout));
        }

        public IAsyncResult BeginWaitForMessage(TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => WaitForMessage(timeout), callback, state);
        }

        public bool EndWaitForMessage(IAsyncResult result)
        {
            return ChannelOperations.End<bool>(result);
        }

        private TimeSpan DefaultReceiveTimeout
        {
            // A receive without a timeout waits up to ten minutes.
            get { return TimeSpan.FromMinutes(10); }
        }

        protected override void OnOpen(TimeSpan timeout)
        {
            // A background thread does not keep the process alive; naming it after the concrete
            // receiver type tells its thread apart in a debugger.
            _poller = new Thread(poll) { IsBackground = true, Name = GetType().Name };
            _poller.Start();
        }

        protected override void OnClose(TimeSpan timeout)
        {
            // Cancelling first wakes the poll loop from its wait; Join then waits up to the close
            // timeout for a running OnPoll to return and moves on if it has not.
            _closing.Cancel();
            if (_poller != null)
            {
                _poller.Join(ChannelOperations.Milliseconds(timeout));
            }
        }

        protected override void OnAbort()
        {
            // Abort cancels the token but does not wait for the poll thread.
            _closing.Cancel();
        }
    }
}
