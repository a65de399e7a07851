/*
 * Fetches a syndication feed over HTTP and turns its entries into dynamic objects. GetFeedItems
 * builds a request with optional Windows credentials from GetNetworkCredential and an
 * If-None-Match header from the caller's FeedState. It parses a 200 reply into a SyndicationFeed
 * and keeps only entries newer than the state's last seen Id. GetDynamicFromSyndicationItem then
 * flattens one item, plus optional feed-level data, into an ExpandoObject, using the private
 * helpers for the primary link, authors and links. The class holds no state, so the caller carries
 * the Etag and last Id from one call to the next.
 */
namespace Nordetra.ServiceModel.Channels.Feed
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Dynamic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.ServiceModel.Security;
    using System.ServiceModel.Description;
    using System.ServiceModel.Channels;
    using System.ServiceModel;
    using System.Xml;

    static class FeedClient
    {
		#region GetNetworkCredential
		/// <summary>
		/// Only a ClientCredentials manager yields a credential, built from the user name, password
		/// and domain of its Windows client credential; any other manager, or null, gives null.
		/// </summary>
		public static NetworkCredential GetNetworkCredential(SecurityCredentialsManager credentials)
        {
            if (credentials is ClientCredentials)
            {
                var clientCredentials = credentials as ClientCredentials;
                return new NetworkCredential(
                    clientCredentials.Windows.ClientCredential.UserName,
                    clientCredentials.Windows.ClientCredential.Password,
                    clientCredentials.Windows.ClientCredential.Domain);
            }
            return null;
        }
		#endregion

        #region GetFeedItems
        /// <summary>
        /// Etag and Feed on the result stay unset unless the server replies 200, and Items then
        /// receives only entries that come after initialState.LastId.
        /// </summary>
        public static FeedItemsResult GetFeedItems(string url, FeedState initialState, SecurityCredentialsManager credentials)
        {
            FeedItemsResult result = new FeedItemsResult();

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/536.5 (KHTML, like Gecko) Chrome/19.0.1084.56 Safari/536.5";

			//
			// Use the credentials that were specified in the client endpoint
			//
			NetworkCredential netCredentials = GetNetworkCredential(credentials);
			if (credentials != null)
			{
				request.Credentials = netCredentials;
			}

            // Sending the stored Etag lets the server answer 304 Not Modified when the feed is
            // unchanged since the last fetch.
            if (!String.IsNullOrEmpty(initialState.LastEtag))
                request.Headers[HttpRequestHeader.IfNoneMatch] = initialState.LastEtag;
            
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // HttpWebRequest throws on non-success statuses, so a 304 arrives here as an
                // exception. It is logged at information level and its response is kept, while any
                // other status, or a failure with no response at all, is traced as an error and
                // rethrown.
                if (ex.Response != null)
                {
                    response = (HttpWebResponse)ex.Response;
                    if (response.StatusCode != HttpStatusCode.NotModified)
                    {
                        Diag.Utility.Trace(
                            TraceEventType.Error, 
                            (int)Diag.TraceIds.FeedClient, 
                            ex, 
                            null, 
                            "Exception from HttpWebRequest.GetResponse()"
                            );
                        throw;
                    }
                    else
                    {
                        Diag.Utility.Trace(
                            TraceEventType.Information,
                            (int)Diag.TraceIds.FeedClient,
                            null,
                            null,
                            "FeedClient: Handled exception thrown by HttpWebRequest.GetResponse() with HttpStatusCode.NotModified"
                            );
                    }
                }
                else
                {
                    Diag.Utility.Trace(
						TraceEventType.Error, 
						(int)Diag.TraceIds.FeedClient, 
						ex, 
						null, 
						"Exception from HttpWebRequest.GetResponse()"
						);
                    throw;
                }
            }

            // Only a 200 reply is parsed. On 304 the result keeps its defaults, so the caller gets
            // no items and no new Etag. The response is closed either way, so its connection is
            // free for the next request.
            using (response)
            if (response.StatusCode == HttpStatusCode.OK)
            {
                result.Etag = response.Headers[HttpResponseHeader.ETag];

                using (var reader = XmlReader.Create(response.GetResponseStream()))
                {
                    SyndicationFeed feed = new SyndicationFeed(reader);
                    result.Feed = feed;

                    // Items are reversed from document order, so the loops below walk them back to
                    // front; a null Items collection becomes an empty array.
                    var items = (feed.Items ?? Enumerable.Empty<SyndicationItem>()).Reverse().ToArray();
                    int lastItemIndex = -1;
                    // Finds the position of the last seen Id, compared ignoring case. If that Id
                    // appears more than once the last match wins, and -1 means it was not found or
                    // LastId is empty.
                    for (int i = 0; i < items.Length; ++i)
                    {
                        if (!String.IsNullOrEmpty(initialState.LastId) && String.Compare(initialState.LastId, items[i].Id, StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            lastItemIndex = i;
                        }
                    }

                    // Keeps only items after that position, or all items when nothing matched.
                    // Example: document order C, B, A becomes A, B, C; with LastId "B" the index
                    // is 1, so only C is returned.
                    for (int i = 0; i < items.Length; ++i)
                    {
                        if (lastItemIndex < 0 || i > lastItemIndex)
                            result.Items.Add(items[i]);
                    }
                }
            }

            return result;
        }
        #endregion

        #region GetDynamicFromSyndicationItem
        public static dynamic GetDynamicFromSyndicationItem(SyndicationItem syndItem, SyndicationFeed syndFeed)
        {
            // Members are added only when their source is present, so callers must not assume
            // FeedTitle, Title, Authors, Links, Summary or Content exist on the result.
            dynamic expando = new ExpandoObject();

            if (syndFeed != null)
            {
                if (syndFeed.Title != null)
                    expando.FeedTitle = syndFeed.Title;
                expando.FeedPrimaryLink = getPrimaryLink(syndFeed.Links);
            }

            expando.Id = syndItem.Id;
            if (syndItem.Title != null)
                expando.Title = syndItem.Title;
            expando.PublishDate = syndItem.PublishDate;

            if (syndItem.Authors != null)
            {
                expando.Authors = new ArrayList();
                foreach (var author in syndItem.Authors)
                {
                    expando.Authors.Add(getDynamicFromSyndicationPerson(author));
                }
            }

            expando.PrimaryLink = getPrimaryLink(syndItem.Links);
            // When the chosen link equals the item Id ignoring case and is not an absolute URI,
            // PrimaryLink is blanked. The link was already escaped by getPrimaryLink, so the
            // comparison uses the escaped form.
            if (expando.PrimaryLink != null &&
                (string.Compare((string)expando.PrimaryLink, (string)expando.Id, StringComparison.InvariantCultureIgnoreCase) == 0))
            {
				Uri url;
				if (!Uri.TryCreate((string)expando.PrimaryLink, UriKind.Absolute, out url))
				{
					expando.PrimaryLink = String.Empty;
				}
			}

            if (syndItem.Links != null)
            {
                expando.Links = new ArrayList();
                foreach (var link in syndItem.Links)
                {
                    expando.Links.Add(getDynamicFromSyndicationLink(link));
                }
            }

            if (syndItem.Summary != null)
                expando.Summary = syndItem.Summary;

            if (syndItem.Content != null)
                expando.Content = syndItem.Content;

            return expando;
        }
        #endregion

        #region private methods

        /// <summary>
        /// Prefers the first link whose relationship type is "alternate", otherwise takes the first
        /// link, and returns null for a null or empty sequence. The chosen URI is escaped with
        /// Uri.EscapeUriString.
        /// </summary>
        private static string getPrimaryLink(IEnumerable<SyndicationLink> links)
        {
            string link = null;
            if (links != null && links.Count() > 0)
            {

                var primaryLink = links.FirstOrDefault(x => x.RelationshipType == "alternate") ?? links.First();
                link = System.Uri.EscapeUriString(primaryLink.Uri.ToString());
            }
            return link;
        }

        /// <summary>
        /// Copies name, email and URI as they stand, nulls included.
        /// </summary>
        private static dynamic getDynamicFromSyndicationPerson(SyndicationPerson syndAuthor)
        {
            dynamic expando = new ExpandoObject();
            expando.Name = syndAuthor.Name;
            expando.Email = syndAuthor.Email;
            expando.Uri = syndAuthor.Uri;
            return expando;
        }

        /// <summary>
        /// A null link yields a null entry in the Links list; Uri is escaped the same way as the
        /// result of getPrimaryLink.
        /// </summary>
        private static dynamic getDynamicFromSyndicationLink(SyndicationLink syndLink)
        {
            if (syndLink == null)
                return null;

            dynamic expando = new ExpandoObject();
            expando.Title = syndLink.Title;
            expando.Uri = System.Uri.EscapeUriString(syndLink.Uri.ToString());
            expando.RelationshipType = syndLink.RelationshipType;
            return expando;
        }
        #endregion

    }
}
