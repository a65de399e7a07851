/*
 * Reads a link from either feed format. Atom links come from the rel, title and href attributes,
 * and RSS links from the element's text, which becomes the Uri.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class SyndicationLink
    {
        private SyndicationLink() { }
        internal static SyndicationLink LoadAtom(XmlReader reader)
        {
            SyndicationLink link = null;
            // Attributes are matched by local name only, and with none of the three present, null
            // is returned. The reader is left on the last attribute, and the caller's next Read
            // moves past the element's start tag.
            if (reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                {
                    if (reader.LocalName == "rel")
                    {
                        if (link == null)
                        {
                            link = new SyndicationLink();
                        }
                        link.RelationshipType = reader.Value;
                    }
                    else if (reader.LocalName == "title")
                    {
                        if (link == null)
                        {
                            link = new SyndicationLink();
                        }
                        link.Title = reader.Value;
                    }
                    else if (reader.LocalName == "href")
                    {
                        if (link == null)
                        {
                            link = new SyndicationLink();
                        }
                        link.Uri = reader.Value;
                    }
                }
            }
            return link;
        }

        internal static SyndicationLink LoadRss(XmlReader reader)
        {
            SyndicationLink link = null;
            // The reader starts on the link start tag. Only a Text or CDATA node after
            // SkipWhitespace yields a link, so RelationshipType and Title stay null for RSS.
            reader.SkipWhitespace();
            if (reader.NodeType == XmlNodeType.Text ||
                reader.NodeType == XmlNodeType.CDATA)
            {
                link = new SyndicationLink();
                link.Uri = StringExtensions.SafeTrim(reader.Value);
            }
            return link;
        }

        public string Title { get; private set; }
        public string Uri { get; private set; }
        public string RelationshipType { get; private set; }
    }
}
