/*
 * Gives every channel here CommunicationObject's lifecycle with one-minute default open and close
 * timeouts. The asynchronous open and close hand the subclass's synchronous OnOpen and OnClose to
 * ChannelOperations, which runs them as tasks. Subclasses supply only OnOpen, OnClose and OnAbort.
 */
using System;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// What the channels of this assembly share: default timeouts, opening and closing run as
    /// their synchronous forms, and no channel properties.
    /// </summary>
    public abstract class ChannelBase : CommunicationObject
    {
        /// <summary>
        /// Answers null for every property type, so a caller asking a channel for any feature this
        /// way gets nothing back.
        /// </summary>
        public T GetProperty<T>() where T : class
        {
            return null;
        }

        protected override TimeSpan DefaultOpenTimeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        protected override TimeSpan DefaultCloseTimeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }

        /// <summary>
        /// The task runs OnOpen on a thread-pool thread and calls the callback when it ends;
        /// OnEndOpen then rethrows any exception that OnOpen threw.
        /// </summary>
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
