/*
 * Hosts a one-way service on the feed transport, polling every 200 milliseconds, and checks what
 * reaches it: each entry once, oldest first, polling that survives a failed request, a stored ETag
 * answered with 304, and a host restarted with a persistence provider resuming after the last
 * entry. Entries are buffered in a BlockingCollection so tests can wait for them with a timeout.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;
using Nordetra.ServiceModel.Channels.Feed;
using Xunit;

[ServiceContract]
public interface IFeedService
{
    /// <summary>
    /// WCF dispatches by action, so this operation receives only messages whose action is
    /// FeedAction.Receive.
    /// </summary>
    [OperationContract(IsOneWay = true, Action = FeedAction.Receive)]
    void Receive(Message message);
}

/// <summary>
/// ServiceHost built from an instance requires single instance mode; it lets the test read that
/// very object's Entries.
/// </summary>
[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
public class FeedService : IFeedService
{
    public readonly BlockingCollection<XElement> Entries = new BlockingCollection<XElement>();

    public void Receive(Message message)
    {
        // The body is loaded at once, as a Message body can be read only once.
        Entries.Add(XElement.Load(message.GetReaderAtBodyContents()));
    }
}

public class FeedReceiverTests
{
    internal static ServiceHost Host(FeedService service, string url, params System.ServiceModel.Description.IEndpointBehavior[] behaviors)
    {
        var host = new ServiceHost(service);
        var binding = new CustomBinding(new FeedTransportBindingElement { PollingInterval = TimeSpan.FromMilliseconds(200) });
        var endpoint = host.AddServiceEndpoint(typeof(IFeedService), binding, url);
        foreach (var behavior in behaviors)
        {
            endpoint.Behaviors.Add(behavior);
        }
        host.Open();
        return host;
    }

    internal static XElement Next(FeedService service)
    {
        XElement entry;
        Assert.True(service.Entries.TryTake(out entry, TimeSpan.FromSeconds(20)), "no entry arrived");
        return entry;
    }

    /// <summary>
    /// Polls keep coming, so requests are discarded until one matches; each is logged as the
    /// If-None-Match value and the status, so " 500" is a request without ETag that got 500.
    /// </summary>
    internal static void WaitFor(FeedServer server, string request)
    {
        string seen;
        do
        {
            Assert.True(server.Requests.TryTake(out seen, TimeSpan.FromSeconds(20)), "no request " + request);
        }
        while (seen != request);
    }

    [Fact]
    public void Host_ReceivesEachNewEntryOnce_OldestFirst()
    {
        using (var server = new FeedServer())
        {
            server.Add("a1", "First");
            server.Add("a2", "Second");
            // The first request after this gets 500 instead of the feed.
            server.FailNext = 1;
            var service = new FeedService();
            var host = Host(service, server.Url);
            try
            {
                // The first poll fails with 500; polling goes on and the next one delivers.
                WaitFor(server, " 500");
                var first = Next(service);
                Assert.Equal("Test feed", (string)first.Element("FeedTitle"));
                Assert.Equal(server.Url, (string)first.Element("FeedPrimaryLink"));
                Assert.Equal("a1", (string)first.Element("Id"));
                Assert.Equal("First", (string)first.Element("Title"));
                // The RSS pubDate in GMT is expected back as an XML date in UTC.
                Assert.Equal("2002-09-07T09:42:31Z", (string)first.Element("PublishDate"));
                Assert.Equal("a1@127.0.0.1", (string)first.Element("Authors").Element("Item").Element("Email"));
                Assert.Equal("http://127.0.0.1/a1", (string)first.Element("PrimaryLink"));
                Assert.Equal("http://127.0.0.1/a1", (string)first.Element("Links").Element("Item").Element("Uri"));
                Assert.Equal("About First", (string)first.Element("Content"));
                Assert.Equal("a2", (string)Next(service).Element("Id"));

                // The stored ETag goes out, the server answers 304, and nothing arrives.
                WaitFor(server, "\"v2\" 304");
                // v2 is the ETag for two entries, so that poll saw no change and delivered
                // nothing.
                Assert.Empty(service.Entries);

                // Polling goes on past the two connections allowed per host, as each response is closed.
                server.Add("a3", "Third");
                // Adding a3 changes the ETag to v3, so the next poll gets the feed and delivers
                // just a3.
                Assert.Equal("a3", (string)Next(service).Element("Id"));
                WaitFor(server, "\"v3\" 304");
                Assert.Empty(service.Entries);
            }
            finally
            {
                host.Close();
            }
        }
    }

    [Fact]
    public void Host_WithPersistence_ResumesAfterTheLastEntry()
    {
        var stateFile = Path.GetTempFileName();
        // GetTempFileName creates the file, so it is deleted to leave a path with no saved state.
        File.Delete(stateFile);
        try
        {
            using (var server = new FeedServer())
            {
                server.Add("r1", "First");
                server.Add("r2", "Second");
                var service = new FeedService();
                var host = Host(service, server.Url, new PersistenceProviderBehavior(new ChannelPersistenceProvider(stateFile)));
                Assert.Equal("r1", (string)Next(service).Element("Id"));
                Assert.Equal("r2", (string)Next(service).Element("Id"));
                host.Close();

                server.Add("r3", "Third");
                service = new FeedService();
                // A second host on the same state file is expected to deliver only r3, skipping r1
                // and r2.
                host = Host(service, server.Url, new PersistenceProviderBehavior(new ChannelPersistenceProvider(stateFile)));
                Assert.Equal("r3", (string)Next(service).Element("Id"));
                WaitFor(server, "\"v3\" 304");
                Assert.Empty(service.Entries);
                host.Close();
            }
        }
        finally
        {
            File.Delete(stateFile);
        }
    }
}
