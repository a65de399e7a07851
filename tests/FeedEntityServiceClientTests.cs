/*
 * Drives the feed-backed entity clients against a local FeedServer: Query is expected to return,
 * as XElements, only entries that client has not yet returned, oldest first; other operations fail
 * with a fault naming them; and the client's credential must pass the feed's basic authentication.
 */
using System;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Channels.Feed;
using Xunit;

public class FeedEntityServiceClientTests
{
    [Fact]
    public void Query_ReturnsTheEntriesNewToTheClient()
    {
        using (var server = new FeedServer())
        {
            // The same client serves every query below, since what counts as new depends on what
            // it already returned.
            var client = new FeedEntityServiceClient(server.Url);
            // A feed with no entries yet has no Items, and gives none.
            Assert.Empty(client.Query("entry", "").Cast<XElement>());

            server.Add("q1", "First");
            server.Add("q2", "Second");

            // FeedServer lists newest first, so q2 precedes q1 in the feed; the expected order q1,
            // q2 is oldest first.
            var entries = client.Query("entry", "").Cast<XElement>().ToList();
            Assert.Equal(new[] { "q1", "q2" }, entries.Select(e => (string)e.Element("Id")));
            var first = entries[0];
            Assert.Equal("Test feed", (string)first.Element("FeedTitle"));
            Assert.Equal("First", (string)first.Element("Title"));
            Assert.Equal("About First", (string)first.Element("Content"));
            Assert.Equal("http://127.0.0.1/q1", (string)first.Element("PrimaryLink"));
            // Authors is a list, so each author sits in an Item; the RSS author text is expected
            // as Email.
            Assert.Equal("q1@127.0.0.1", (string)first.Element("Authors").Element("Item").Element("Email"));

            server.Add("q3", "Third");
            // Only q3 comes back, since q1 and q2 were returned before, and a query with nothing
            // added returns nothing.
            Assert.Equal(new[] { "q3" }, client.Query("entry", "").Cast<XElement>().Select(e => (string)e.Element("Id")));
            Assert.Empty(client.Query("entry", "").Cast<XElement>());
            client.Close();
        }
    }

    [Fact]
    public void OtherOperations_FailAsNotSupported()
    {
        var client = new FeedEntityServiceClient("http://127.0.0.1:9/feed.xml");
        var calls = new Action[]
        {
            () => client.Create("item"), () => client.Update("item"), () => client.Delete("entry", "1"),
            () => client.Fetch("entry", "1"), () => client.GetFields("entry"), () => client.GetEntities(),
            () => client.GetSchema()
        };
        var names = new[] { "Create", "Update", "Delete", "Fetch", "GetFields", "GetEntities", "GetSchema" };
        for (int i = 0; i < calls.Length; i++)
        {
            // Each call must fail with a FaultException carrying the not-supported message, not
            // with a network error.
            var fault = Assert.Throws<FaultException>(calls[i]);
            Assert.Equal("FeedRequestSender: The " + names[i] + " operation is not supported", fault.Message);
        }
    }

    [Fact]
    public void Query_SendsTheClientsCredentialToTheFeed()
    {
        using (var server = new FeedServer("reader", "s3cret"))
        {
            server.Add("c1", "Private");
            var binding = new CustomBinding(new FeedTransportBindingElement());
            var address = new EndpointAddress(server.Url);

            var client = new EntityServiceClient(address, binding, new NetworkCredential("reader", "s3cret"), false);
            Assert.Equal("c1", (string)client.Query("entry", "").Cast<XElement>().Single().Element("Id"));

            var stranger = new EntityServiceClient(address, binding, new NetworkCredential("reader", "wrong"), false);
            // A wrong password gets 401 from FeedServer, which is expected as a WebException
            // rather than a fault.
            var refused = Assert.Throws<WebException>(() => stranger.Query("entry", ""));
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);
        }
    }
}
