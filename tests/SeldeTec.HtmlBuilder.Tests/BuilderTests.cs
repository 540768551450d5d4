/*
 * Drives Builder with HTML templates whose runat="server" elements are filled from a Resolver,
 * covering data, raw, iterator, condition and cast elements and %%name%% placeholders inside
 * attributes. TestResolver registers one SingleVariableResolver per name. EmHook shows how a raw
 * element's hook and hook-tag attributes route the converted value through IHook.Apply. Results
 * are compared as exact strings, so whitespace, entity form and attribute order all matter.
 */
using System;
using System.Xml;
using SeldeTec.Evaluator.Types;
using SeldeTec.HtmlBuilder.Conversion;
using Xunit;

namespace SeldeTec.HtmlBuilder.Tests
{
	public class BuilderTests
	{
		sealed class TestResolver : Resolver
		{
			/// <summary>
			/// Returning this lets resolvers be built in one chained expression.
			/// </summary>
			public TestResolver Add (string name, object value)
			{
				AddVariableResolver (new SingleVariableResolver (name, value));
				return this;
			}
		}

		sealed class EmHook : IHook
		{
			public string Apply (string value, object tag)
			{
				// The tag is the resolved hook-tag variable, so hook-tag="name" puts the name in
				// an em element ahead of the converted raw markup.
				return "<em>" + tag + "</em>" + value;
			}
		}

		/// <summary>
		/// The head is cut off so that only the body is compared.
		/// </summary>
		static string Body (string page)
		{
			return page.Substring (page.IndexOf ("<body>"));
		}

		[Fact]
		public void BuildFillsEveryTag ()
		{
			var resolver = new TestResolver ()
				.Add ("t", "Café").Add ("name", "Ann").Add ("html", "<B>bold<br>")
				.Add ("items", new[] { "x", "y" }).Add ("flag", true).Add ("obj", (object) "cast")
				.Add ("hook", new EmHook ());
			string template = "<html><head><title runat=\"server\" lang=\"%%t%%\">T</title></head><body>"
				+ "<p><data runat=\"server\">name</data></p>"
				+ "<div><raw runat=\"server\">html</raw></div>"
				+ "<div><raw runat=\"server\" hook=\"hook\" hook-tag=\"name\">html</raw></div>"
				+ "<ul><iterator runat=\"server\" over=\"items\" instance=\"i\"><li><data runat=\"server\">i</data></li></iterator></ul>"
				+ "<condition runat=\"server\" if=\"flag\"><p>yes</p></condition>"
				+ "<condition runat=\"server\" if=\"!flag\"><p>no</p></condition>"
				+ "<cast runat=\"server\" value=\"obj\" type=\"string\" name=\"s\"><i><data runat=\"server\">s</data></i></cast>"
				+ "<cast runat=\"server\" value=\"flag\" type=\"string\" name=\"s\"><i>dropped</i></cast>"
				+ "<a runat=\"server\" href=\"/u/%%name%%/%%t%%\">a</a></body></html>";

			string page = new Builder (template, resolver, new XHtmlConverter ()).Build ();

			Assert.Contains ("<title lang=\"Caf&#0233;\">T</title>", page);
			// The raw markup is lowercased and closed, and runat attributes disappear. The false
			// condition is dropped, and so is the second cast, whose boolean value is not a
			// string. The iterator repeats its body once per element.
			Assert.Equal ("<body><p>Ann</p><div><b>bold<br /></b></div><div><em>Ann</em><b>bold<br /></b></div>"
				+ "<ul><li>x</li><li>y</li></ul><p>yes</p><i>cast</i><a href=\"/u/Ann/Caf&#0233;\">a</a></body></html>", Body (page));
		}

		[Fact]
		public void BuilderWithDocTypeUsesItsResolver ()
		{
			// With a doctype, the output is the doctype, a newline and the page, and the
			// self-closed p is written as an open and close pair.
			var builder = new Builder ("<!DOCTYPE html>", "<p runat=\"server\" title=\"%%name%%\" />", new TestResolver ().Add ("name", "Ann"));

			Assert.Equal ("<!DOCTYPE html>" + Environment.NewLine + "<p title=\"Ann\"></p>", builder.Build ());
		}

		[Fact]
		public void BuilderWithDocTypeConvertsRawTags ()
		{
			// Raw content is converted even though no converter is passed to this constructor.
			var builder = new Builder ("<!DOCTYPE html>", "<div><raw runat=\"server\">html</raw></div>", new TestResolver ().Add ("html", "<B>bold"));

			Assert.Equal ("<!DOCTYPE html>" + Environment.NewLine + "<div><b>bold</b></div>", builder.Build ());
		}

		[Fact]
		public void BuildEscapesAmpersandsAndQuotes ()
		{
			string template = "<p runat=\"server\" title=\"%%t%%\">a &amp; b &lt; c</p>";
			string page = new Builder (template, new TestResolver ().Add ("t", "Tom & \"Jerry\""), new XHtmlConverter ()).Build ();

			string body = page.Substring (page.IndexOf ("<p"));
			Assert.Equal ("<p title=\"Tom &amp; &quot;Jerry&quot;\">a &amp; b &lt; c</p>", body);
			// LoadXml throws if the escaped output is not well-formed.
			new XmlDocument ().LoadXml (body);
		}

		[Theory]
		[InlineData ("<p runat=\"client\" />")]
		[InlineData ("<p runat=\"server\" title=\"a%%name\" />")]
		public void BuildRejectsBadTemplates (string template)
		{
			// Building the bad template throws from Build, not from the constructor: both a runat
			// value other than server and an unclosed %% placeholder are rejected.
			var builder = new Builder (template, new TestResolver ().Add ("name", "Ann"), new XHtmlConverter ());

			Assert.Throws<InvalidOperationException> (() => builder.Build ());
		}
	}
}
