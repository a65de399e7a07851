using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using Nordetra.ServiceModel;
using Nordetra.ServiceModel.Behaviors;
using Nordetra.ServiceModel.Channels.Feed;

namespace FeedWatch
{
    [ServiceContract]
    public interface IFeedWatch
    {
        [OperationContract(IsOneWay = true, Action = FeedAction.Receive)]
        void Receive(Message entry);
    }

    /// <summary>
    /// Hosts a service on the feed binding at the feed's URL and prints each entry it receives;
    /// with --query, prints the entries that a query of the feed returns. A state file, when given,
    /// keeps the last entry printed, so that a new run prints only what came after it.
    /// </summary>
    public class Program : IFeedWatch
    {
        public void Receive(Message entry)
        {
            print(XElement.Load(entry.GetReaderAtBodyContents()));
        }

        static void print(XElement entry)
        {
            Console.WriteLine("{0}  ({1})", (string)entry.Element("Title"), (string)entry.Element("Id"));
        }

        static int Main(string[] args)
        {
            var query = args.Length > 0 && args[0] == "--query";
            var rest = args.Skip(query ? 1 : 0).ToArray();
            if (rest.Length < 1 || rest.Length > 2)
            {
                Console.Error.WriteLine("usage: FeedWatch.exe [--query] FEED-URL [STATE-FILE]");
                return 2;
            }
            // With a state file, the last entry is kept there, and a new run goes on after it.
            var persistence = rest.Length == 2
                ? new PersistenceProviderBehavior(new ChannelPersistenceProvider(rest[1]))
                : null;
            if (query)
            {
                var client = new FeedEntityServiceClient(rest[0]);
                if (persistence != null)
                {
                    client.Endpoint.Behaviors.Add(persistence);
                }
                foreach (XElement entry in client.Query("entry", ""))
                {
                    print(entry);
                }
                client.Close();
                return 0;
            }
            var host = new ServiceHost(typeof(Program));
            var binding = new CustomBinding(new FeedTransportBindingElement { PollingInterval = TimeSpan.FromSeconds(5) });
            var endpoint = host.AddServiceEndpoint(typeof(IFeedWatch), binding, rest[0]);
            if (persistence != null)
            {
                endpoint.Behaviors.Add(persistence);
            }
            host.Open();
            Console.WriteLine("Watching {0}; press Enter to stop.", rest[0]);
            Console.ReadLine();
            host.Close();
            return 0;
        }
    }
}
