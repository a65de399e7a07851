/*
 * Checks SyndicationFeed, built from an XmlReader over literal XML: RSS 2.0 channels and Atom
 * feeds give a title, links and items, any other root is refused with FeedParseException, an RSS
 * item without guid takes its id from link, description or title in that order, and dates are read
 * as RFC 822 in RSS and ISO 8601 in Atom.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Nordetra.ServiceModel.Channels.Feed;
using Xunit;

public class SyndicationFeedTests
{
    static SyndicationFeed parse(string xml)
    {
        return new SyndicationFeed(XmlReader.Create(new StringReader(xml)));
    }

    static SyndicationItem rssItem(string itemXml)
    {
        // Wraps one item in a minimal channel; Single fails the test if the parse gives anything
        // but exactly one item.
        return parse("<rss version=\"2.0\"><channel><title>T</title>" + itemXml + "</channel></rss>").Items.Single();
    }

    [Fact]
    public void Rss_GivesChannelAndItems()
    {
        // Title and guid carry spaces around them, which the assertions below expect trimmed.
        var feed = parse(@"<?xml version=""1.0""?>
<rss version=""2.0"">
  <channel>
    <title>Liftoff News</title>
    <link>http://liftoff.example/</link>
    <item>
      <title> Star City </title>
      <link>http://liftoff.example/star-city</link>
      <description>How do Americans get ready?</description>
      <author>editor@liftoff.example</author>
      <pubDate>Tue, 03 Jun 2003 09:39:21 GMT</pubDate>
      <guid> http://liftoff.example/2003/06/03.html#item573 </guid>
    </item>
    <item>
      <title>Second</title>
      <guid>item574</guid>
    </item>
  </channel>
</rss>");

        Assert.Equal("Liftoff News", feed.Title);
        Assert.Equal("http://liftoff.example/", feed.Links.Single().Uri);
        var items = feed.Items.ToList();
        Assert.Equal(2, items.Count);
        var item = items[0];
        Assert.Equal("http://liftoff.example/2003/06/03.html#item573", item.Id);
        Assert.Equal("Star City", item.Title);
        Assert.Equal("How do Americans get ready?", item.Content);
        // An RSS author holds only text, which is expected as the author's Email.
        Assert.Equal("editor@liftoff.example", item.Authors.Single().Email);
        Assert.Equal("http://liftoff.example/star-city", item.Links.Single().Uri);
        Assert.Equal(new DateTimeOffset(2003, 6, 3, 9, 39, 21, TimeSpan.Zero), item.PublishDate);
        Assert.Equal("item574", items[1].Id);
    }

    [Fact]
    public void Atom_GivesFeedAndEntries()
    {
        var feed = parse(@"<?xml version=""1.0"" encoding=""utf-8""?>
<feed xmlns=""http://www.w3.org/2005/Atom"">
  <title>Example Feed</title>
  <link href=""http://example.org/"" />
  <entry>
    <title>Atom-Powered Robots Run Amok</title>
    <link rel=""alternate"" title=""Robots"" href=""http://example.org/2003/12/13/atom03"" />
    <id>urn:uuid:1225c695-cfb8-4ebb-aaaa-80da344efa6a</id>
    <updated>2003-12-13T18:30:02Z</updated>
    <published>2003-12-13T18:30:02+01:00</published>
    <summary>Some text.</summary>
    <content>The whole text.</content>
    <author>
      <name>John Doe</name>
      <uri>http://example.org/john</uri>
      <email>john@example.org</email>
    </author>
  </entry>
</feed>");

        Assert.Equal("Example Feed", feed.Title);
        Assert.Equal("http://example.org/", feed.Links.Single().Uri);
        var entry = feed.Items.Single();
        Assert.Equal("urn:uuid:1225c695-cfb8-4ebb-aaaa-80da344efa6a", entry.Id);
        Assert.Equal("Atom-Powered Robots Run Amok", entry.Title);
        // Atom keeps summary and content apart, while an RSS description is expected as Content.
        Assert.Equal("Some text.", entry.Summary);
        Assert.Equal("The whole text.", entry.Content);
        // published is used, not updated: the expected time carries the +01:00 offset of
        // published.
        Assert.Equal(new DateTimeOffset(2003, 12, 13, 18, 30, 2, TimeSpan.FromHours(1)), entry.PublishDate);
        var author = entry.Authors.Single();
        Assert.Equal("John Doe", author.Name);
        Assert.Equal("http://example.org/john", author.Uri);
        Assert.Equal("john@example.org", author.Email);
        var link = entry.Links.Single();
        // The link's rel and title attributes are kept as RelationshipType and Title.
        Assert.Equal("alternate", link.RelationshipType);
        Assert.Equal("Robots", link.Title);
        Assert.Equal("http://example.org/2003/12/13/atom03", link.Uri);
    }

    [Fact]
    public void OtherRoot_IsRefused()
    {
        // An html root is neither rss nor feed, so parsing throws.
        Assert.Throws<FeedParseException>(() => parse("<html><title>Not a feed</title></html>"));
    }

    [Fact]
    public void RssItemId_FallsBackFromGuidToLinkToDescriptionToTitle()
    {
        Assert.Equal("g", rssItem("<item><guid>g</guid><link>http://a/</link><title>t</title></item>").Id);
        Assert.Equal("http://a/", rssItem("<item><link>http://a/</link><description>d</description></item>").Id);
        Assert.Equal("d", rssItem("<item><description>d</description><title>t</title></item>").Id);
        Assert.Equal("t", rssItem("<item><title>t</title><pubDate>Sat, 07 Sep 2002 09:42:31 GMT</pubDate></item>").Id);
        // With no guid, link, description or title there is no id, and the item is refused.
        Assert.Throws<FeedParseException>(() => rssItem("<item><pubDate>Sat, 07 Sep 2002 09:42:31 GMT</pubDate></item>"));
    }

    [Fact]
    public void Dates_AreReadAsRfc822InRssAndIso8601InAtom()
    {
        Func<string, DateTimeOffset> rss = date => rssItem("<item><guid>g</guid><pubDate>" + date + "</pubDate></item>").PublishDate;
        // This feed declares no Atom namespace and is still expected to parse as Atom.
        Func<string, DateTimeOffset> atom = date => parse("<feed><entry><id>i</id><published>" + date + "</published></entry></feed>").Items.Single().PublishDate;

        var expected = new DateTimeOffset(2002, 9, 7, 9, 42, 31, TimeSpan.Zero);
        Assert.Equal(expected, rss("Sat, 07 Sep 2002 09:42:31 GMT"));
        // 11:42:31 at +0200 is 09:42:31 UTC; DateTimeOffset equality compares instants, so it
        // matches expected.
        Assert.Equal(expected, rss("Sat, 07 Sep 2002 11:42:31 +0200"));
        // A day without a leading zero and without a weekday is accepted, and the -0500 offset is
        // kept rather than turned into UTC.
        Assert.Equal(TimeSpan.FromHours(-5), rss("7 Sep 2002 04:42:31 -0500").Offset);
        Assert.Equal(expected, atom("2002-09-07T09:42:31Z"));
        // Fractional seconds are allowed in the Atom form.
        Assert.Equal(expected, atom("2002-09-07T11:42:31.000+02:00"));
        // Unreadable dates throw FormatException, not FeedParseException.
        Assert.Throws<FormatException>(() => rss("yesterday"));
        Assert.Throws<FormatException>(() => atom("07/09/2002"));
    }
}
