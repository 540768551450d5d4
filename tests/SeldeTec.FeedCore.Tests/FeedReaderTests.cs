/*
 * Feeds small RSS 2.0, RSS 1.0 (RDF) and Atom documents, from strings or a temporary file, through
 * FeedReader and checks the resulting Channel. It checks titles, links, authors, dates converted
 * to UTC, item order, descriptions, categories and item identifiers. The rules pinned include
 * which item fields feed the identifier and how undated items borrow the channel date. They also
 * cover unreadable item dates, and which malformed documents are rejected with ParseException.
 */
using System;
using System.IO;
using System.Xml;
using SeldeTec.FeedCore;
using SeldeTec.FeedCore.Readers;
using SeldeTec.Utility.Security;
using Xunit;

namespace SeldeTec.FeedCore.Tests
{
	public class FeedReaderTests
	{
		/// <summary>
		/// Declares the RDF syntax namespace, the RSS 1.0 default namespace, Dublin Core and the
		/// content module for every RDF case.
		/// </summary>
		const string RdfNs = "xmlns:rdf=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns=\"http://purl.org/rss/1.0/\" " +
			"xmlns:dc=\"http://purl.org/dc/elements/1.1/\" xmlns:content=\"http://purl.org/rss/1.0/modules/content/\"";

		static Channel Read (string xml)
		{
			// The XML is read from memory, so no file or network is involved.
			return FeedReader.Read (new XmlTextReader (new StringReader (xml)));
		}

		static DateTime Utc (int y, int mo, int d, int h, int mi, int s)
		{
			return new DateTime (y, mo, d, h, mi, s, DateTimeKind.Utc);
		}

		[Fact]
		public void ReadsRss2ChannelItemsIdsAndDates ()
		{
			var channel = Read (@"<rss version=""2.0""><channel>
				<title>Example</title>
				<link>http://example.com/</link>
				<pubDate>Tue, 10 Jun 2003 04:00:00 +0200</pubDate>
				<item><title>One</title><guid>http://example.com/1</guid><pubDate>Wed, 11 Jun 2003 08:00:00 GMT</pubDate></item>
				<item><title>Two</title><link>http://example.com/2</link><description>&lt;b&gt;bold&lt;/b&gt;</description></item>
				<item><title>Three</title></item>
				<item><description>no title, dropped</description></item>
			</channel></rss>");

			Assert.Equal ("Example", channel.Title);
			Assert.Equal (new Uri ("http://example.com/"), channel.Link);
			// The offset +0200 is two hours ahead of UTC, so 04:00 in the feed is 02:00 UTC.
			Assert.Equal (Utc (2003, 6, 10, 2, 0, 0), channel.PublicationDate.Value.ToUniversalTime ());
			// The fourth item has no title and is dropped, leaving three.
			Assert.Equal (new[] { "One", "Two", "Three" }, channel.Items.ConvertAll (i => i.Title));

			// ids are the MD5 of the guid, else the link, else channel link + title: the same everywhere
			Assert.Equal (new Guid ("d9f2e09b-cc81-eaf4-77e4-f9dad3020ff6"), channel.Items[0].UniqueIdentifier);
			Assert.Equal (new Uri ("http://example.com/1"), channel.Items[0].Link);
			Assert.Equal (StringToGuidEncoder.OneOffEncode ("http://example.com/2"), channel.Items[1].UniqueIdentifier);
			Assert.Equal (StringToGuidEncoder.OneOffEncode ("http://example.com/Three"), channel.Items[2].UniqueIdentifier);
			// The escaped markup in the description comes out as real tags.
			Assert.Equal ("<b>bold</b>", channel.Items[1].Description);

			// undated items take the channel date, one second more for each
			Assert.Equal (Utc (2003, 6, 11, 8, 0, 0), channel.Items[0].PublicationDate.Value.ToUniversalTime ());
			Assert.Equal (Utc (2003, 6, 10, 2, 0, 0), channel.Items[1].PublicationDate.Value.ToUniversalTime ());
			Assert.Equal (Utc (2003, 6, 10, 2, 0, 1), channel.Items[2].PublicationDate.Value.ToUniversalTime ());
		}

		[Fact]
		public void ReadsRdfItemsInSequenceOrder ()
		{
			// The items appear in document order a then b, but the channel's rdf:Seq lists b then
			// a; the expected order B, A shows that the sequence decides.
			var channel = Read (@"<rdf:RDF " + RdfNs + @">
				<channel rdf:about=""http://example.org/"">
					<title>RDF Example</title>
					<link>example.org</link>
					<dc:creator>Ann</dc:creator>
					<items><rdf:Seq><rdf:li rdf:resource=""http://example.org/b""/><rdf:li rdf:resource=""http://example.org/a""/></rdf:Seq></items>
				</channel>
				<item rdf:about=""http://example.org/a"">
					<title>A</title>
					<link>http://example.org/a</link>
					<dc:date>2003-06-10T04:00:00-05:00</dc:date>
				</item>
				<item rdf:about=""http://example.org/b"">
					<title>B</title>
					<link>http://example.org/b</link>
					<dc:subject>misc</dc:subject>
					<content:encoded><![CDATA[<p>Body</p>]]></content:encoded>
				</item>
			</rdf:RDF>");

			Assert.Equal ("RDF Example", channel.Title);
			Assert.Equal ("Ann", channel.Author);
			Assert.Equal (new Uri ("http://example.org/"), channel.Link);
			Assert.Equal (new[] { "B", "A" }, channel.Items.ConvertAll (i => i.Title));
			// Item B's content:encoded supplies its description and its dc:subject the category.
			Assert.Equal ("<p>Body</p>", channel.Items[0].Description);
			Assert.Equal ("misc", channel.Items[0].Category);
			Assert.Equal (StringToGuidEncoder.OneOffEncode ("http://example.org/a"), channel.Items[1].UniqueIdentifier);
			// At offset -05:00, 04:00 local is 09:00 UTC.
			Assert.Equal (Utc (2003, 6, 10, 9, 0, 0), channel.Items[1].PublicationDate.Value.ToUniversalTime ());
			// Neither item B nor the channel has a date, so PublicationDate stays null.
			Assert.Null (channel.Items[0].PublicationDate);
		}

		[Fact]
		public void ReadsAtomFromFile ()
		{
			string path = Path.GetTempFileName ();
			try {
				File.WriteAllText (path, @"<?xml version=""1.0""?>
<feed xmlns=""http://www.w3.org/2005/Atom"">
	<title>Atom Example</title>
	<link rel=""self"" href=""http://example.org/feed.atom""/>
	<link href=""http://example.org/""/>
	<updated>2003-12-13T18:30:02Z</updated>
	<author><name>John</name></author>
	<entry>
		<title>Entry one</title>
		<link href=""http://example.org/1""/>
		<id>urn:uuid:1225c695-cfb8-4ebb-aaaa-80da344efa6a</id>
		<published>2003-12-13T08:29:29.5-04:00</published>
		<content type=""xhtml""><div xmlns=""http://www.w3.org/1999/xhtml"">Hi</div></content>
	</entry>
	<entry><title>Link only</title><link href=""http://example.org/2""/></entry>
	<entry><title>Neither id nor link, dropped</title></entry>
</feed>");
				// Reading by Uri covers the file route; a local path becomes a file Uri.
				var channel = FeedReader.Read (new Uri (path));

				Assert.Equal ("Atom Example", channel.Title);
				Assert.Equal ("John", channel.Author);
				// The rel=self link is not taken; the plain link gives the channel link.
				Assert.Equal (new Uri ("http://example.org/"), channel.Link);
				Assert.Equal (Utc (2003, 12, 13, 18, 30, 2), channel.PublicationDate.Value.ToUniversalTime ());
				// The third entry has neither id nor link and is dropped.
				Assert.Equal (new[] { "Entry one", "Link only" }, channel.Items.ConvertAll (i => i.Title));
				// An Atom id is hashed as text, just as an RSS guid is.
				Assert.Equal (StringToGuidEncoder.OneOffEncode ("urn:uuid:1225c695-cfb8-4ebb-aaaa-80da344efa6a"), channel.Items[0].UniqueIdentifier);
				// The time is -04:00 with half a second, so 08:29:29.5 becomes 12:29:29.500 UTC.
				Assert.Equal (Utc (2003, 12, 13, 12, 29, 29).AddMilliseconds (500), channel.Items[0].PublicationDate.Value.ToUniversalTime ());
				Assert.Contains (">Hi</div>", channel.Items[0].Description);
				Assert.Equal (StringToGuidEncoder.OneOffEncode ("http://example.org/2"), channel.Items[1].UniqueIdentifier);
				// The undated entry takes the feed's updated time.
				Assert.Equal (channel.PublicationDate, channel.Items[1].PublicationDate);
			} finally {
				File.Delete (path);
			}
		}

		[Fact]
		public void Rss2ReadsDiggCategory ()
		{
			var channel = Read (@"<rss xmlns:digg=""http://digg.com/docs/diggrss/""><channel><title>Digg</title>
				<item><title>Story</title><digg:category>Tech &amp;amp; Science</digg:category></item>
			</channel></rss>");

			// The text is escaped twice in the XML, and the single ampersand expected shows that
			// it is decoded once more after XML parsing.
			Assert.Equal ("Tech & Science", channel.Items[0].Category);
		}

		[Fact]
		public void Rss2ChannelLinkWithoutSchemeFallsBackToHttp ()
		{
			var channel = Read ("<rss><channel><title>T</title><link>www.example.com</link></channel></rss>");

			// With no scheme, http is put in front, and Uri adds the trailing slash.
			Assert.Equal (new Uri ("http://www.example.com/"), channel.Link);
		}

		[Fact]
		public void RdfImageAndTextinputDoNotOverwriteTheChannel ()
		{
			var channel = Read (@"<rdf:RDF " + RdfNs + @">
				<channel rdf:about=""http://example.org/""><title>Example</title><link>http://example.org/</link><description>News</description></channel>
				<image rdf:about=""http://example.org/logo.png""><title>Logo</title><link>http://example.org/logo</link></image>
				<textinput rdf:about=""http://example.org/search""><title>Search</title><description>Search this</description><link>http://example.org/search</link></textinput>
			</rdf:RDF>");

			// The image and textinput elements carry their own title, link and description, and
			// the channel's values must survive them.
			Assert.Equal ("Example", channel.Title);
			Assert.Equal ("News", channel.Description);
			Assert.Equal (new Uri ("http://example.org/"), channel.Link);
		}

		[Fact]
		public void ElementsWithoutWhitespaceBetweenAreAllRead ()
		{
			// The elements follow one another with no whitespace between, so each one must be read
			// straight after the previous one ends.
			var atom = Read ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>A</title>" +
				"<author><email>j@example.org</email><name>John</name></author>" +
				"<entry><id>1</id><author><uri>http://j.example.org/</uri><email>j@example.org</email></author><title>E</title></entry></feed>");
			Assert.Equal ("John", atom.Author);
			// The entry author has no name, so the email stands in; the feed author's name wins
			// even though it comes after the email.
			Assert.Equal ("j@example.org", atom.Items[0].Author);
			Assert.Equal ("E", atom.Items[0].Title);

			var rdf = Read ("<rdf:RDF " + RdfNs + "><channel><title>R</title></channel>" +
				"<item><title>I</title><content:encoded>Body</content:encoded><dc:date>2004-01-02T03:04:05Z</dc:date><dc:creator>Ann</dc:creator></item></rdf:RDF>");
			Assert.Equal ("Body", rdf.Items[0].Description);
			Assert.Equal (Utc (2004, 1, 2, 3, 4, 5), rdf.Items[0].PublicationDate.Value.ToUniversalTime ());
			Assert.Equal ("Ann", rdf.Items[0].Author);

			var rss = Read ("<rss xmlns:content=\"http://purl.org/rss/1.0/modules/content/\"><channel><title>S</title>" +
				"<item><content:encoded>Body</content:encoded><title>I</title><link>http://example.com/i</link></item></channel></rss>");
			Assert.Equal ("I", rss.Items[0].Title);
			Assert.Equal (new Uri ("http://example.com/i"), rss.Items[0].Link);
		}

		[Fact]
		public void AtomEntrySourceDoesNotOverwriteTheEntry ()
		{
			// The source element has its own id, title and link, which must not replace the
			// entry's. So entry one keeps a null link and entry two keeps id 2.
			var channel = Read ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>A</title>" +
				"<entry><id>1</id><title>One</title><source><id>src</id><title>Source</title><link href=\"http://src.example.org/\"/></source></entry>" +
				"<entry><id>2</id><title>Two</title><source><id>src</id><title>Source</title></source></entry></feed>");

			Assert.Equal (new[] { "One", "Two" }, channel.Items.ConvertAll (i => i.Title));
			Assert.Equal (StringToGuidEncoder.OneOffEncode ("2"), channel.Items[1].UniqueIdentifier);
			Assert.Null (channel.Items[0].Link);
		}

		[Fact]
		public void ReadsAtomWithAPrefixedNamespace ()
		{
			// Atom is recognised by the namespace URI, whatever the prefix.
			var channel = Read ("<a:feed xmlns:a=\"http://www.w3.org/2005/Atom\"><a:title>Prefixed</a:title>" +
				"<a:link href=\"http://example.org/\"/><a:author><a:name>John</a:name></a:author></a:feed>");

			Assert.Equal ("Prefixed", channel.Title);
			Assert.Equal ("John", channel.Author);
			Assert.Equal (new Uri ("http://example.org/"), channel.Link);
		}

		[Fact]
		public void AtomHtmlTitlesAreReadAsText ()
		{
			var channel = Read ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title type=\"html\">&lt;b&gt;Tom&lt;/b&gt; &amp;amp; Jerry</title>" +
				"<entry><id>1</id><title type=\"text/html\">&lt;em&gt;Hi&lt;/em&gt; there</title></entry></feed>");

			// Titles typed html are decoded and stripped of tags; the double-escaped ampersand
			// ends up as a single &.
			Assert.Equal ("Tom & Jerry", channel.Title);
			Assert.Equal ("Hi there", channel.Items[0].Title);
		}

		[Fact]
		public void RdfItemLinkWithoutSchemeIsTakenAsHttp ()
		{
			var channel = Read ("<rdf:RDF " + RdfNs + "><channel><title>R</title></channel>" +
				"<item><title>I</title><link>www.example.org/i</link></item></rdf:RDF>");

			// An RDF item link without a scheme also gets http.
			Assert.Equal (new Uri ("http://www.example.org/i"), channel.Items[0].Link);
		}

		/// <summary>
		/// The cases cover a non-feed root, a channel without a title, items with no channel, and
		/// channel dates RSS or Atom cannot parse. They also cover an Atom title of an unknown
		/// type; unlike an item date, a bad channel date is fatal.
		/// </summary>
		[Theory]
		[InlineData ("<html><body/></html>")]
		[InlineData ("<nothing/>")]
		[InlineData ("<rss><channel><link>http://example.com/</link></channel></rss>")]
		[InlineData ("<rss><item><title>no channel</title></item></rss>")]
		[InlineData ("<rss><channel><title>T</title><pubDate>yesterday</pubDate></channel></rss>")]
		[InlineData ("<rss><channel><title>T</title><lastBuildDate>32 Jan 2003 10:00:00 GMT</lastBuildDate></channel></rss>")]
		[InlineData ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>T</title><updated>13/12/2003</updated></feed>")]
		[InlineData ("<feed xmlns=\"http://www.w3.org/2005/Atom\"><title type=\"image/png\">T</title></feed>")]
		[InlineData ("<rdf:RDF " + RdfNs + "><item><title>no channel</title></item></rdf:RDF>")]
		public void RejectsFeedsItCannotRead (string xml)
		{
			Assert.Throws<ParseException> (() => Read (xml));
		}

		[Fact]
		public void BadItemDateLeavesTheItemUndated ()
		{
			var channel = Read (@"<rss><channel><title>T</title><lastBuildDate>Sat, 01 Mar 2008 12:00 EST</lastBuildDate>
				<item><title>I</title><pubDate>sometime</pubDate></item></channel></rss>");

			// The unparsable item date is not an error: the item falls back to the channel date,
			// and EST is five hours behind UTC, so 12:00 becomes 17:00 UTC.
			Assert.Equal (Utc (2008, 3, 1, 17, 0, 0), channel.Items[0].PublicationDate.Value.ToUniversalTime ());
		}
	}
}
