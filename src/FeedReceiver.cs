/*
 * Polls a feed at the receiver's local address and hands each new item to Dispatch as a one-way
 * message. Each poll asks FeedClient for items, passing the current FeedState, then dispatches the
 * items in order and records progress in that state. The state is persisted when the binding
 * supplies a persistence provider.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Security;
using Nordetra.Parsing;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class FeedReceiver : PollingOneWayReceiver, IBindingParameters, ICredentials
    {
        private BindingParameterCollection _bindingParameters;
        private ChannelPersistenceProvider persistenceProvider;

        public BindingParameterCollection BindingParameters
        {
            get
            {
                return _bindingParameters;
            }
            // Setting the parameters swaps the in-memory state for one loaded from the persistence
            // provider. It must happen before the first poll for saved progress to be used.
            // Without the behavior, the fresh in-memory state is kept.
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

        FeedState state = new FeedState();

        protected override void OnPoll()
        {
            var result = FeedClient.GetFeedItems(LocalAddress.Uri.ToString(), state,Credentials);
            foreach (var item in result.Items)
            {
                // LastId is saved after each successful dispatch, and dispatchItem rethrows on
                // failure. So if the second of three items fails, LastId stays at the first item
                // and LastEtag is not updated.
                this.dispatchItem(item,result.Feed);
                state.LastId = item.Id;
                state.Save();
            }
            state.LastEtag = result.Etag;
            state.Save();
        }

        private void dispatchItem(SyndicationItem item, SyndicationFeed feed)
        {
            try
            {
                var msg = Message.CreateMessage(MessageVersion.Default, FeedAction.Receive, new XmlObjectDictionaryReader(FeedClient.GetDynamicFromSyndicationItem(item, feed)));
                this.Dispatch(msg, TimeSpan.FromSeconds(30));
            }
            catch (Exception e)
            {
                Diag.Utility.Trace(TraceEventType.Error, 102, e, null, "FeedReceiver:  Dispatch threw exception. ");
                throw;
            }
        }
    }
}
