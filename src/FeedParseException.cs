/*
 * Signals that feed XML could not be turned into a feed or item. Examples are a root element other
 * than rss or feed, or an RSS item with no usable id.
 */
using System;
using System.Runtime.Serialization;

namespace Nordetra.ServiceModel.Channels.Feed
{
    [Serializable]
    public class FeedParseException : Exception
    {
        public FeedParseException() { }
        public FeedParseException(string message) : base(message) { }
        public FeedParseException(string message, Exception inner) : base(message, inner) { }
        protected FeedParseException(
          SerializationInfo info,
          StreamingContext context)
            : base(info, context) { }
    }
}
