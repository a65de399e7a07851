/*
 * Plugs the feed receiver and request sender into the generic transport, with NullSender filling
 * the one-way sender slot.
 */
using System;
using System.ServiceModel.Channels;
using Nordetra.ServiceModel;


namespace Nordetra.ServiceModel.Channels.Feed
{
    public class FeedTransportBindingElement : GenericTransportBindingElement<NullSender, FeedReceiver, FeedRequestSender>
    {
        public TimeSpan PollingInterval { get; set; }

        public override FeedReceiver CreateReceiver()
        {
            return new FeedReceiver() { Interval = this.PollingInterval };
        }

        public override FeedRequestSender CreateRequester()
        {
            return new FeedRequestSender();
        }

        /// <summary>
        /// Only PollingInterval is copied. An unset interval is TimeSpan.Zero, and that value is
        /// passed unchanged to each receiver.
        /// </summary>
        public override BindingElement Clone()
        {
            FeedTransportBindingElement clone = new FeedTransportBindingElement();
            clone.PollingInterval = this.PollingInterval;
            return clone;
        }
    }
}
