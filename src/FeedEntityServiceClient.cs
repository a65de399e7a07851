/*
 * Creates an entity service client for a feed address. The string is wrapped in an EndpointAddress
 * and paired with a custom binding whose only element is the feed transport, and the client uses
 * the process's default network credentials.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.MsmqIntegration;
using System.ServiceModel.PeerResolvers;
using System.ServiceModel.Security;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;
using Nordetra.ServiceModel.Query;

namespace Nordetra.ServiceModel.Channels.Feed
{
	public class FeedEntityServiceClient : EntityServiceClient
	{
		public FeedEntityServiceClient(string address):base(new EndpointAddress(address),new CustomBinding(new FeedTransportBindingElement()),CredentialCache.DefaultNetworkCredentials,false)
		{
		}
	}
}
