/*
 * Covers the HtmlBuilder conversion helpers: XHtmlConverter, which turns tag soup into well-formed
 * XHTML; XmlAsciiWriter, which writes non-ASCII text as character references; the XHtmlUtility
 * passes that strip active content, make links absolute and wrap search hits in spans;
 * PlainTextConverter; EmailBuilder; and the entity-name and typographic-character tables. Most
 * tests load a small XmlDocument, run one pass on it in place and compare OuterXml as an exact
 * string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SeldeTec.HtmlBuilder.Conversion;
using SeldeTec.HtmlBuilder.Email;
using SeldeTec.HtmlBuilder.Encoding;
using Xunit;
using Hit = SeldeTec.HtmlBuilder.Conversion.XHtmlUtility.HighlightDetails;

namespace SeldeTec.HtmlBuilder.Tests
{
	public class ConversionTests
	{
		static XmlDocument Load (string xml)
		{
			var doc = new XmlDocument ();
			doc.LoadXml (xml);
			return doc;
		}

		/// <summary>
		/// Tag names are lowercased, open elements closed and bare attribute values quoted. Named
		/// entities become characters, hex references become decimal, a stray &lt; becomes
		/// &amp;lt;, comments are dropped (an unterminated one ends at the first &gt;), and a
		/// valueless attribute such as selected is removed.
		/// </summary>
		[Theory]
		[InlineData ("<P>Caf&eacute; &amp; <b>bold<br>&#x41;</P><p>2 < 3", "<p>Café &amp; <b>bold<br />&#65;</b></p><p>2 &lt; 3</p>")]
		[InlineData ("<img src=foo.png>", "<img src=\"foo.png\" />")]
		[InlineData ("<font color=red>x", "<font color=\"red\">x</font>")]
		[InlineData ("<a href=http://x/y title=t>z</a>", "<a href=\"http://x/y\" title=\"t\">z</a>")]
		[InlineData ("x <!-- a > b -->XYZ", "x XYZ")]
		[InlineData ("x <!-- a >bZ", "x bZ")]
		[InlineData ("x <!-- a < b -->XYZ", "x XYZ")]
		[InlineData ("a <b and <i>x</i>", "a &lt;b and <i>x</i>")]
		[InlineData ("<option selected value=2>two</option>", "<option value=\"2\">two</option>")]
		public void XHtmlConverterMakesTagSoupWellFormed (string html, string xhtml)
		{
			Assert.Equal (xhtml, new XHtmlConverter ().Apply (html));
		}

		[Fact]
		public void XmlAsciiWriterWritesOneReferencePerCharacter ()
		{
			var writer = new StringWriter ();
			// The emoji is written as one reference to its full code point rather than two
			// surrogate halves, and é is padded to four digits.
			using (var xmlWriter = new XmlAsciiWriter (writer))
				Load ("<p>\U0001F600 \u00e9</p>").WriteTo (xmlWriter);

			Assert.Equal ("<p>&#128512; &#0233;</p>", writer.ToString ());
		}

		[Fact]
		public void UpperCaseNamesMatchUnderTurkishCulture ()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo ("tr-TR");
				XmlDocument doc = Load ("<div><SCRIPT>x()</SCRIPT><IFRAME /><IMG src=\"i.png\" /></div>");

				XHtmlUtility.RemoveActiveElements (doc);
				XHtmlUtility.MakeLinksAbsolute (doc, new Uri ("http://h/"));

				// The utility passes keep the element names' case in the document; only the
				// converter lowercases them.
				Assert.Equal ("<div><IMG src=\"http://h/i.png\" /></div>", doc.OuterXml);
				Assert.Equal ("<p title=\"t\">x<img src=\"i.png\" /></p>", new XHtmlConverter ().Apply ("<P TITLE=t>x<IMG SRC=i.png></P>"));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void PlainTextConverterGivesPlainText ()
		{
			string html = "<p>&ldquo;Hi&rdquo;&nbsp;&mdash;  it&rsquo;s <script>x()</script><b>done</b>&hellip;</p>";

			// Curly quotes map to ASCII quotes. The non-breaking space, the dash and the double
			// space collapse into " - ", script content is dropped and the ellipsis becomes a
			// single period.
			Assert.Equal ("\"Hi\" - it's done.", new PlainTextConverter (new XHtmlConverter ()).Apply (html));
		}

		[Theory]
		[InlineData ("<div><p>find me here</p></div>", "<div><p>find <span class=\"hit\">me</span> here</p></div>")]
		[InlineData ("<div><span class=\"n\">find me here</span></div>",
			"<div><span class=\"n\"></span><span class=\"n \">find </span><span class=\"n hit\">me</span><span class=\"n \"> here</span></div>")]
		public void HighlightSearchTermsWrapsRanges (string xml, string expected)
		{
			XmlDocument doc = Load (xml);

			// The end index is inclusive: in "find me here", "me" starts at 5, so Hit("hit", 5, 6)
			// covers both letters.
			XHtmlUtility.HighlightSearchTerms (doc, text => new[] { new Hit ("hit", text.IndexOf ("me"), text.IndexOf ("me") + 1) });

			Assert.Equal (expected, doc.OuterXml);
		}

		[Fact]
		public void HighlightSearchTermsClampsRangesPastTheEnd ()
		{
			XmlDocument doc = Load ("<p>abc</p>");

			// Range 0 to 5 on "abc" is clamped to the text, and the range starting at 7 lies
			// wholly past the end and is dropped.
			XHtmlUtility.HighlightSearchTerms (doc, text => new[] { new Hit ("hit", 0, 5), new Hit ("hit", 7, 9) });

			Assert.Equal ("<p><span class=\"hit\">abc</span></p>", doc.OuterXml);
		}

		[Fact]
		public void MakeLinksAbsoluteResolvesAgainstBase ()
		{
			XmlDocument doc = Load ("<div><a href=\"../b/c.html\">x</a><a href=\"/docs/a.html\">r</a><p><img src=\"'i.png'\" /></p><a href=\"http://o/\">o</a></div>");

			XHtmlUtility.MakeLinksAbsolute (doc, new Uri ("http://h/a/index.html"));

			Assert.Equal ("<div><a href=\"http://h/b/c.html\">x</a><a href=\"http://h/docs/a.html\">r</a><p><img src=\"http://h/a/i.png\" /></p><a href=\"http://o/\">o</a></div>", doc.OuterXml);
		}

		[Fact]
		public void MakeLinksAbsoluteSkipsAnUnparsableQuotedLink ()
		{
			// The quoted link cannot be parsed, so it is left as it is and the later img is still
			// resolved.
			XmlDocument doc = Load ("<p><a href=\"'http://'\">x</a><img src=\"i.png\" /></p>");

			XHtmlUtility.MakeLinksAbsolute (doc, new Uri ("http://h/"));

			Assert.Equal ("<p><a href=\"'http://'\">x</a><img src=\"http://h/i.png\" /></p>", doc.OuterXml);
		}

		[Fact]
		public void RemoveActiveElementsStripsScriptsAndHandlers ()
		{
			// The mixed-case onClick handler and the href with a leading space and a mixed-case
			// javascript scheme are removed while title stays; script, marquee and iframe go with
			// their content.
			XmlDocument doc = Load ("<div onClick=\"x()\"><script>x()</script><marquee>m</marquee><p><a href=\" JavaScript:x()\" title=\"t\">k</a></p><iframe /></div>");

			XHtmlUtility.RemoveActiveElements (doc);

			Assert.Equal ("<div><p><a title=\"t\">k</a></p></div>", doc.OuterXml);
		}

		[Fact]
		public void EmailBuilderFillsTheMaster ()
		{
			Func<string, Stream> stream = s => new MemoryStream (System.Text.Encoding.UTF8.GetBytes (s));
			// Each replacement's position picks its {n} slot, so name fills {0} and site fills {1}
			// whatever their element order.
			string template = "<email><body><![CDATA[<p>Hi {0} from {1}</p>]]></body><replacements>"
				+ "<replacement key=\"site\" position=\"1\" /><replacement key=\"name\" position=\"0\" /></replacements></email>";
			// The master's TEMPLATE comment is replaced by the formatted body, and everything
			// around it, including the style, is kept.
			var builder = new EmailBuilder (stream ("<html><style>p{color:red}</style><!-- TEMPLATE --></html>"), stream (template));

			string html = builder.Build (new Dictionary<string, string> { { "name", "Ann" }, { "site", "x.org" } });

			Assert.Equal ("<html><style>p{color:red}</style><p>Hi Ann from x.org</p></html>", html);
		}

		/// <summary>
		/// Lookups are case-sensitive, so Eacute and eacute give different characters, and an
		/// unknown name gives null.
		/// </summary>
		[Theory]
		[InlineData ("eacute", "\u00e9")]
		[InlineData ("amp", "&")]
		[InlineData ("lt", "<")]
		[InlineData ("hellip", "\u2026")]
		[InlineData ("Eacute", "\u00c9")]
		[InlineData ("nope", null)]
		public void CharacterEncodingsMapEntityNames (string name, string text)
		{
			CharacterEncoding encoding = CharacterEncodings.Instance.GetEncoding (name);

			Assert.Equal (text, encoding == null ? null : encoding.UnicodeText);
		}

		[Theory]
		[InlineData ('\u201c', '"')]
		[InlineData ('\u2019', '\'')]
		[InlineData ('\u2013', '-')]
		[InlineData ('a', null)]
		public void CharacterRemappingsMapTypographicCharacters (char from, char? to)
		{
			CharacterRemapping remapping = CharacterRemappings.Instance.GetRemapping (from);

			Assert.Equal (to, remapping == null ? (char?) null : remapping.To);
		}
	}
}
