/*
 * Parses an RSS or Atom document from an XmlReader into a title, links and items. The constructor
 * checks the root element and hands the reader to loadRss or loadAtom. Those methods scan forward
 * and pass each link and each item or entry element to SyndicationLink and SyndicationItem. The
 * helpers advance the same reader, so on return it stands at the end of what they consumed and
 * scanning resumes from there.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class SyndicationFeed
    {
        public SyndicationFeed(XmlReader reader)
        {
            //get to the first node.
            while (reader.Read() && reader.NodeType != XmlNodeType.Element) ;

            // The loop above skips any XML declaration, comments and whitespace before the root.
            // If the document has no element, LocalName is empty and the FeedParseException is
            // thrown.
            if (reader.LocalName == "rss")
            {
                this.loadRss(reader);
            }
            else if (reader.LocalName == "feed")
            {
                this.loadAtom(reader);
            }
            else
            {
                throw new FeedParseException(
                    "Cannot determine Syndication feed type.  First element should be rss or feed");
            }
        }

        private void loadRss(XmlReader reader)
        {
            List<SyndicationLink> links = null;
            List<SyndicationItem> items = null;
            // Only content inside a non-empty channel element is examined, and once inside, the
            // inner loop keeps reading to the end of the document. Each title met outside an item
            // overwrites Title, so the last one wins; item titles are consumed by
            // SyndicationItem.LoadRss and never reach this check.
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == "channel" &&
                    !reader.IsEmptyElement)
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element &&
                            reader.LocalName == "title" &&
                            !reader.IsEmptyElement)
                        {
                            reader.SkipWhitespace();
                            // Only a Text node after SkipWhitespace sets the feed title; CDATA is
                            // not taken here.
                            if (reader.NodeType == XmlNodeType.Text)
                            {
                                this.Title = reader.Value;
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element &&
                                 reader.LocalName == "link" &&
                                !reader.IsEmptyElement)
                        {
                            var link = SyndicationLink.LoadRss(reader);
                            if (link != null)
                            {
                                if (links == null)
                                {
                                    links = new List<SyndicationLink>();
                                }
                                links.Add(link);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.Element &&
                                 reader.LocalName == "item" &&
                                 !reader.IsEmptyElement)
                        {
                            var item = SyndicationItem.LoadRss(reader);
                            if (item != null)
                            {
                                if (items == null)
                                {
                                    items = new List<SyndicationItem>();
                                }
                                items.Add(item);
                            }
                        }
                    }

                }
            }
            // Links and Items are assigned only when at least one was parsed, so a feed with none
            // leaves them null, not empty.
            if (links != null)
            {
                this.Links = links;
            }
            if (items != null)
            {
                this.Items = items;
            }

        }

        private void loadAtom(XmlReader reader)
        {
            List<SyndicationLink> links = null;
            List<SyndicationItem> items = null;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == "title" &&
                    !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text)
                    {
                        this.Title = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                            reader.LocalName == "link" )
                {
                    // Atom links carry their data in attributes and are often empty elements, so,
                    // unlike the RSS branch, no IsEmptyElement test is made.
                    var link = SyndicationLink.LoadAtom(reader);
                    if (link != null)
                    {
                        if (links == null)
                        {
                            links = new List<SyndicationLink>();
                        }
                        links.Add(link);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                         reader.LocalName == "entry" &&
                         !reader.IsEmptyElement)
                {
                    // LoadAtom reads to the closing tag of the entry, so titles and links inside
                    // an entry are not taken as the feed's own.
                    var item = SyndicationItem.LoadAtom(reader);
                    if (item != null)
                    {
                        if (items == null)
                        {
                            items = new List<SyndicationItem>();
                        }
                        items.Add(item);
                    }
                }
            }
            // As in loadRss, the properties stay null unless something was found.
            if (links != null)
            {
                this.Links = links;
            }
            if (items != null)
            {
                this.Items = items;
            }

        }

        /// <summary>
        /// Null when no Text title was found.
        /// </summary>
        public string Title { get; private set; }
        public IEnumerable<SyndicationLink> Links { get; private set; }
        public IEnumerable<SyndicationItem> Items { get; private set; }
    }
}
