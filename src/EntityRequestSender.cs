/*
 * Turns each request message into a call on one of eight abstract operations that a concrete
 * transport implements, and returns that call's result as the reply message. Request reads the
 * body as an element of named arguments, picks the operation by the Action header, and builds the
 * reply from the result. The Begin/End forms run Request as a task through ChannelOperations.
 */
using System;
using System.Collections;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using System.Xml.Schema;
using Nordetra.Parsing;
using Nordetra.ServiceModel.Query;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// Request channel of an entity transport: the request's Action names the operation and its
    /// body holds the arguments; the reply's body holds the result.
    /// </summary>
    public abstract class EntityRequestSender : ChannelBase, IRequestChannel
    {
        public EndpointAddress RemoteAddress { get; set; }

        public Uri Via { get; set; }

        protected abstract IEnumerable OnQuery(string entityType, QueryStringParser query);
        protected abstract XmlSchema GetSchema();
        protected abstract string OnCreate(object item);
        protected abstract bool OnUpdate(object item);
        protected abstract bool OnDelete(string entityType, string id);
        protected abstract object OnFetch(string entityType, string id);
        protected abstract object OnGetFields(string entityType);
        protected abstract object OnGetEntities();

        public Message Request(Message message, TimeSpan timeout)
        {
            // The body is read once into an element whose children are the arguments by name; a
            // missing child gives a null argument rather than an error, since casting a null
            // XElement to string yields null.
            var arguments = XElement.Load(message.GetReaderAtBodyContents());
            Func<string, string> argument = name => (string)arguments.Element(name);
            object result;
            // The Action must match one of these names exactly, case included; EntityServiceClient
            // sends these same strings.
            switch (message.Headers.Action)
            {
                case "Query":
                    result = OnQuery(argument("entityType"), new QueryStringParser(argument("query")));
                    break;
                case "Create":
                    // Create and Update pass the item element itself, not its text, so the
                    // subclass receives an XElement typed as object.
                    result = OnCreate(arguments.Element("item"));
                    break;
                case "Update":
                    result = OnUpdate(arguments.Element("item"));
                    break;
                case "Delete":
                    result = OnDelete(argument("entityType"), argument("id"));
                    break;
                case "Fetch":
                    result = OnFetch(argument("entityType"), argument("id"));
                    break;
                case "GetFields":
                    result = OnGetFields(argument("entityType"));
                    break;
                case "GetEntities":
                    result = OnGetEntities();
                    break;
                case "GetSchema":
                    // The schema travels as its serialized text, which
                    // EntityServiceClient.GetSchema parses back with XmlSchema.Read.
                    var schema = new StringWriter();
                    GetSchema().Write(schema);
                    result = schema.ToString();
                    break;
                default:
                    throw new ActionNotSupportedException(
                        string.Format("EntityRequestSender: no operation has the action '{0}'", message.Headers.Action));
            }
            // The reply keeps the request's message version and appends Response to its Action;
            // for example, a request with Action Query gets a reply with Action QueryResponse, its
            // body built from the result.
            return Message.CreateMessage(message.Version, message.Headers.Action + "Response",
                new XmlObjectDictionaryReader(result));
        }

        /// <summary>
        /// Without a timeout the one-minute DefaultSendTimeout below is used; the synchronous
        /// Request takes its timeout but does not wait on anything with it.
        /// </summary>
        public Message Request(Message message)
        {
            return Request(message, DefaultSendTimeout);
        }

        public IAsyncResult BeginRequest(Message message, TimeSpan timeout, AsyncCallback callback, object state)
        {
            return ChannelOperations.Begin(() => Request(message, timeout), callback, state);
        }

        public IAsyncResult BeginRequest(Message message, AsyncCallback callback, object state)
        {
            return BeginRequest(message, DefaultSendTimeout, callback, state);
        }

        public Message EndRequest(IAsyncResult result)
        {
            return ChannelOperations.End<Message>(result);
        }

        private TimeSpan DefaultSendTimeout
        {
            get { return TimeSpan.FromMinutes(1); }
        }
    }
}
