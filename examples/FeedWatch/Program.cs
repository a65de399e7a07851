using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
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
    /// with --query, prints the entries that a query of the feed returns.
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
            if (args.Length == 2 && args[0] == "--query")
            {
                var client = new FeedEntityServiceClient(args[1]);
                foreach (XElement entry in client.Query("entry", ""))
                {
                    print(entry);
                }
                client.Close();
                return 0;
            }
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: FeedWatch.exe [--query] FEED-URL");
                return 2;
            }
            var host = new ServiceHost(typeof(Program));
            var binding = new CustomBinding(new FeedTransportBindingElement { PollingInterval = TimeSpan.FromSeconds(5) });
            host.AddServiceEndpoint(typeof(IFeedWatch), binding, args[0]);
            host.Open();
            Console.WriteLine("Watching {0}; press Enter to stop.", args[0]);
            Console.ReadLine();
            host.Close();
            return 0;
        }
    }
}
