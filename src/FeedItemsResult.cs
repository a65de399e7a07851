using System.Collections.Generic;

namespace Nordetra.ServiceModel.Channels.Feed
{
    /// <summary>
    /// What one download of a feed gives: the entries after the last one seen, and the ETag.
    /// </summary>
    class FeedItemsResult
    {
        public FeedItemsResult()
        {
            Items = new List<SyndicationItem>();
        }

        public string Etag { get; set; }
        public SyndicationFeed Feed { get; set; }
        public List<SyndicationItem> Items { get; private set; }
    }
}
