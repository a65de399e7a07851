/*
 * Builds one feed item from a reader positioned on an Atom entry or RSS item start element. Both
 * loaders read until the reader returns to that element's depth and pick known child elements by
 * local name. They create the item only when the first value is found, so an element with nothing
 * recognised yields null. Authors and links are collected through SyndicationPerson and
 * SyndicationLink and attached after the loop, and LoadRss also derives an id when none is given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace Nordetra.ServiceModel.Channels.Feed
{
    public class SyndicationItem
    {
        /// <summary>
        /// Private so that items come only from the two loaders.
        /// </summary>
        private SyndicationItem() { }

        internal static SyndicationItem LoadAtom(XmlReader reader)
        {
            SyndicationItem item = null;
            // The start element's depth is the stop mark. For an entry at depth 1, children are at
            // depth 2, and the loop breaks on the closing entry tag at depth 1, leaving the reader
            // there for the caller.
            var depth = reader.Depth;
            List<SyndicationPerson> authors = null;
            List<SyndicationLink> links = null;
            while (reader.Read())
            {
                // Checked first so that the closing tag of the entry is never treated as content.
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == "id" &&
                    !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    // Text and CDATA values are both accepted; any other node type leaves the
                    // field unset.
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        Console.WriteLine(reader.Value);
                        item.Id = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                reader.LocalName == "published" &&
                !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.PublishDate = reader.ReadValueAsDateTimeOffset();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "summary" &&
                        !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.Summary = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "title" &&
                        !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.Title = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "content" &&
                        !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.Content = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "author" &&
                        !reader.IsEmptyElement)
                {
                    // SyndicationPerson.LoadAtom consumes the author element up to its closing
                    // tag, so this loop resumes after it.
                    var author = SyndicationPerson.LoadAtom(reader);
                    if (author != null)
                    {
                        if (authors == null)
                        {
                            authors = new List<SyndicationPerson>();
                        }
                        authors.Add(author);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "link")
                {
                    // Link elements are handled even when empty, since SyndicationLink.LoadAtom
                    // reads only attributes.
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
                        !reader.IsEmptyElement)
                {
                    // Any other non-empty child is skipped up to its own end tag at the same
                    // depth. This stops a nested id, title or link inside an extension element
                    // from overwriting the entry's fields. Empty unknown elements need no
                    // skipping.
                    var name = reader.LocalName;
                    var innerDepth = reader.Depth;
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.EndElement &&
                            reader.LocalName == name &&
                            reader.Depth == innerDepth)
                        {
                            break;
                        }
                    }
                }
            }

            // Links or authors alone are enough to produce an item, even with no id or title.
            // Lists are attached only when non-empty, so Links and Authors are otherwise null.
            if (links != null)
            {
                if (item == null)
                {
                    item = new SyndicationItem();
                }
                item.Links = links;
            }
            if (authors != null)
            {
                if (item == null)
                {
                    item = new SyndicationItem();
                }
                item.Authors = authors;
            }
            return item;
        }

        internal static SyndicationItem LoadRss(XmlReader reader)
        {
            SyndicationItem item = null;
            // Same depth stop as LoadAtom, but unknown elements are not skipped here, so a guid,
            // title or link nested at any depth below the item is matched too.
            var depth = reader.Depth;
            List<SyndicationPerson> authors = null;
            List<SyndicationLink> links = null;
            while (reader.Read())
            {
                if (reader.Depth <= depth)
                {
                    break;
                }
                if (reader.NodeType == XmlNodeType.Element &&
                    reader.LocalName == "guid" &&
                    !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.Id = StringExtensions.SafeTrim(reader.Value);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                reader.LocalName == "pubDate" &&
                !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.PublishDate = reader.ReadValueAsDateTimeOffset();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "title" &&
                        !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        // Unlike the Atom loader, the RSS id, title and link text go through
                        // SafeTrim, while description is stored as read into Content.
                        item.Title = StringExtensions.SafeTrim(reader.Value);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "description" &&
                        !reader.IsEmptyElement)
                {
                    reader.SkipWhitespace();
                    if (reader.NodeType == XmlNodeType.Text ||
                        reader.NodeType == XmlNodeType.CDATA)
                    {
                        if (item == null)
                        {
                            item = new SyndicationItem();
                        }
                        item.Content = reader.Value;
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "author" &&
                        !reader.IsEmptyElement)
                {
                    var author = SyndicationPerson.LoadRss(reader);
                    if (author != null)
                    {
                        if (authors == null)
                        {
                            authors = new List<SyndicationPerson>();
                        }
                        authors.Add(author);
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element &&
                        reader.LocalName == "link" &&
                        !reader.IsEmptyElement)
                {
                    // RSS links are text elements, so an empty link element is ignored.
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
            }

            if (links != null)
            {
                if (item == null)
                {
                    item = new SyndicationItem();
                }
                item.Links = links;
                // Without a guid, the first link's URI becomes the id. links is created only when
                // a link is added, so First() always finds one.
                if(
                    String.IsNullOrEmpty(item.Id) && 
                    links.Count > 0)
                {
                    item.Id = links.First().Uri.ToString();
                }
            }
            if (authors != null)
            {
                if (item == null)
                {
                    item = new SyndicationItem();
                }
                item.Authors = authors;
            }
            // The remaining fallbacks, in order, are description text, then title. For an item
            // with no guid or link, description "Body" and title "T", the id becomes "Body"; with
            // a blank description it becomes "T". These checks use IsNullOrWhiteSpace, while the
            // link fallback uses IsNullOrEmpty.
            if(item != null)
            {
                if(String.IsNullOrWhiteSpace(item.Id) && !String.IsNullOrWhiteSpace(item.Content))
                {
                    item.Id = item.Content;
                }
                else if(String.IsNullOrWhiteSpace(item.Id) && !String.IsNullOrWhiteSpace(item.Title))
                {
                    item.Id = item.Title;
                }
            }
            // An item that was found but still has a blank id ends the whole feed parse with
            // FeedParseException. An item with nothing recognised returns null instead, and the
            // caller simply does not add it.
            if (item != null && String.IsNullOrWhiteSpace(item.Id))
            {
                throw new FeedParseException("Cannot find item RSS feed item id.");
            }
            return item;
        }

        /// <summary>
        /// The Atom id as read, or for RSS the trimmed guid or one of the fallbacks chosen in
        /// LoadRss.
        /// </summary>
        public string Id { get; private set; }
        /// <summary>
        /// DateTimeOffset.MinValue when no published or pubDate element supplied a value.
        /// </summary>
        public DateTimeOffset PublishDate { get; private set; }
        /// <summary>
        /// Filled only from Atom summary; LoadRss never sets it.
        /// </summary>
        public string Summary { get; private set; }
        public string Title { get; private set; }
        public string Content { get; private set; }
        
        /// <summary>
        /// Authors and Links are null, not empty, when none were found.
        /// </summary>
        public IEnumerable<SyndicationPerson> Authors { get; private set; }
        public IEnumerable<SyndicationLink> Links { get; private set; }
    }
}
