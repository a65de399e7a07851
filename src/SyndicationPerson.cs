/*
 * Reads a feed author, either from the name, uri and email children of an Atom author element or
 * from an RSS author element's text, which is stored as Email.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class SyndicationPerson
    {
        private SyndicationPerson() { }
        internal static SyndicationPerson LoadAtom(XmlReader reader)
        {
            SyndicationPerson person = null;
            // Same depth stop as the item loaders: reading ends on the author's closing tag, which
            // leaves the reader where SyndicationItem.LoadAtom expects it.
            var depth = reader.Depth;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == "name" &&
                    !reader.IsEmptyElement)
                {
                    // Unlike the item and link loaders, this has no Text or CDATA check, so the
                    // value comes from whatever node SkipWhitespace stops on. The person is
                    // created as soon as one of these elements is seen, even if its value is
                    // empty.
                    reader.SkipWhitespace();
                    if (person == null)
                    {
                        person = new SyndicationPerson();
                    }
                    person.Name = reader.Value;
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                reader.LocalName == "uri" &&
                    !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (person == null)
                    {
                        person = new SyndicationPerson();
                    }
                    person.Uri = reader.Value;
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                reader.LocalName == "email" &&
                    !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (person == null)
                    {
                        person = new SyndicationPerson();
                    }
                    person.Email = reader.Value;
                }
            }
            return person;
        }

        internal static SyndicationPerson LoadRss(XmlReader reader)
        {
            SyndicationPerson person = null;
            // The whole text goes into Email, and Name and Uri stay null.
            reader.SkipWhitespace();
            if (reader.NodeType == XmlNodeType.Text ||
                reader.NodeType == XmlNodeType.CDATA)
            {
                person = new SyndicationPerson();
                person.Email = reader.Value;
            }
            return person;
        }

        public string Name { get; private set; }
        public string Email { get; private set; }
        public string Uri { get; private set; }
    }
}
