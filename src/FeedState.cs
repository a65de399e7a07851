/*
 * Carries the feed read position, the last ETag and last item id, between polls and, through a
 * channel persistence provider, across restarts.
 */
using System;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Nordetra.ServiceModel.Channels.Feed
{
    /// <summary>
    /// This class should capture state that will survive a reboot.
    /// </summary>
    /// 
    [Serializable]
    public class FeedState
    {
        public FeedState()
        {
            persistenceProvider = null;
            LastEtag = string.Empty;
            LastId = string.Empty;
        }

        /// <summary>
        /// Loads whatever the provider last stored. If it holds nothing, LastEtag and LastId stay
        /// null rather than empty as in the parameterless constructor.
        /// </summary>
        public FeedState(ChannelPersistenceProvider pp)
        {
            persistenceProvider = pp;
            var saved = (FeedState)persistenceProvider.RetrieveState();
            if (saved != null)
            {
                this.LastEtag = saved.LastEtag;
                this.LastId = saved.LastId;
            }
        }

        public void Save()
        {
            if (persistenceProvider != null)
            {
                persistenceProvider.PersistState(this);
            }
        }

        /// <summary>
        /// Kept out of serialization so that only the two position fields are persisted.
        /// </summary>
        [NonSerialized]
        private ChannelPersistenceProvider persistenceProvider;
        public string LastEtag;
        public string LastId;
    }
}
