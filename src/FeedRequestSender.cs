/*
 * Serves entity queries against a feed at the channel's remote address. A query returns every item
 * FeedClient yields for the current FeedState, each turned into a dynamic object, and advances
 * that state. All other entity operations fail with a FaultException, and the channel lifetime
 * hooks do nothing.
 */
using System;
using System.Collections;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.MsmqIntegration;
using System.ServiceModel.PeerResolvers;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;
using Nordetra.ServiceModel.Query;
using System.Xml.Schema;
using System.ServiceModel.Security;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class FeedRequestSender : EntityRequestSender, IBindingParameters, ICredentials
    {
        private BindingParameterCollection _bindingParameters;
        private ChannelPersistenceProvider persistenceProvider;

        public BindingParameterCollection BindingParameters
        {
            get
            {
                return _bindingParameters;
            }
            // Loads persisted progress when a PersistenceProviderBehavior is among the parameters,
            // replacing the default in-memory state. Without it, progress lasts only as long as
            // this sender.
            set
            {
                _bindingParameters = value;
                var persistenceBehavior = _bindingParameters.Find<PersistenceProviderBehavior>();
                if (persistenceBehavior != null)
                {
                    persistenceProvider = persistenceBehavior.PersistenceProvider;
                    state = new FeedState(persistenceProvider);
                }
            }
        }

        public SecurityCredentialsManager Credentials
        {
            get;
            set;
        }

        private FeedState state = new FeedState();
        protected override IEnumerable OnQuery(string entityType, QueryStringParser query)
        {
            // entityType and query are not used, so every call reads the same feed and the result
            // depends only on the stored state.
            var result = FeedClient.GetFeedItems(RemoteAddress.Uri.ToString(), state, Credentials);
            var entries = new ArrayList();
            foreach (var item in result.Items)
            {
                entries.Add(FeedClient.GetDynamicFromSyndicationItem(item, result.Feed));
                // After the loop LastId holds the id of the last item returned; items with ids a,
                // b and c leave LastId as c.
                state.LastId = item.Id;
            }
            // State is saved only when items came back. An empty result leaves LastEtag and LastId
            // as they were, both in memory and in the store.
            if (result.Items.Count > 0)
            {
                state.LastEtag = result.Etag;
                state.Save();
            }
            return entries;
        }
        
        protected override XmlSchema GetSchema()
        {
            throw getUnsupportedException("GetSchema");
        }

        protected override string OnCreate(object item)
        {
            throw getUnsupportedException("Create");
        }

        /// <summary>
        /// Builds the FaultException thrown by each unsupported operation, so callers receive a
        /// fault that names the operation.
        /// </summary>
        private Exception getUnsupportedException(string operation)
        {
            return new FaultException(string.Format("FeedRequestSender: The {0} operation is not supported",operation));
        }
        
        protected override bool OnUpdate(object item)
        {
            throw getUnsupportedException("Update");
        }

        protected override bool OnDelete(string entityType, string id)
        {
            throw getUnsupportedException("Delete");
        }

        protected override object OnFetch(string entityType, string id)
        {
            throw getUnsupportedException("Fetch");
        }

        protected override object OnGetFields(string entityType)
        {
            throw getUnsupportedException("GetFields");
        }

        protected override object OnGetEntities()
        {
            throw getUnsupportedException("GetEntities");
        }

        #region Operations
        #endregion
        #region Channel Lifetime

        protected override void OnAbort()
        {
        }

        protected override void OnClose(TimeSpan timeout)
        {
        }

        protected override void OnOpen(TimeSpan timeout)
        {
        }

        #endregion
    }
}
