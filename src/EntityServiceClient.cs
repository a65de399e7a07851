using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml.Linq;
using System.Xml.Schema;
using Nordetra.Parsing;

namespace Nordetra.ServiceModel
{
    /// <summary>
    /// The caller's side of an entity transport. One channel serves the client's life, so what
    /// the transport keeps between requests carries from one call to the next.
    /// </summary>
    public class EntityServiceClient : ClientBase<IEntityService>
    {
        public EntityServiceClient(EndpointAddress address, Binding binding, NetworkCredential credential, bool allowNtlm)
            : base(binding, address)
        {
            ClientCredentials.Windows.ClientCredential = credential;
#pragma warning disable 618 // AllowNtlm is marked obsolete; the caller's bool is kept there all the same
            ClientCredentials.Windows.AllowNtlm = allowNtlm;
#pragma warning restore 618
        }

        /// <summary>
        /// The entries that the query returns, an XElement each.
        /// </summary>
        public IEnumerable Query(string entityType, string query)
        {
            return request("Query", "entityType", entityType, "query", query).Elements();
        }

        public string Create(object item)
        {
            return (string)request("Create", "item", item);
        }

        public bool Update(object item)
        {
            return (bool)request("Update", "item", item);
        }

        public bool Delete(string entityType, string id)
        {
            return (bool)request("Delete", "entityType", entityType, "id", id);
        }

        public object Fetch(string entityType, string id)
        {
            return request("Fetch", "entityType", entityType, "id", id);
        }

        public object GetFields(string entityType)
        {
            return request("GetFields", "entityType", entityType);
        }

        public object GetEntities()
        {
            return request("GetEntities");
        }

        public XmlSchema GetSchema()
        {
            return XmlSchema.Read(new StringReader((string)request("GetSchema")), null);
        }

        /// <summary>
        /// Sends the operation with its arguments, given as name and value pairs, and gives the
        /// reply's body.
        /// </summary>
        private XElement request(string action, params object[] arguments)
        {
            var body = new Dictionary<string, object>();
            for (int i = 0; i < arguments.Length; i += 2)
            {
                body.Add((string)arguments[i], arguments[i + 1]);
            }
            var message = Message.CreateMessage(MessageVersion.Default, action, new XmlObjectDictionaryReader(body));
            using (var reply = Channel.Request(message))
            {
                return XElement.Load(reply.GetReaderAtBodyContents());
            }
        }
    }
}
