/*
 * Merges an HTML master with an email template. The constructor puts the /email/body text of the
 * XML template in place of the master's "<!-- TEMPLATE -->" marker and records each replacement's
 * key and position. Build then passes the caller's content to string.Format at those positions.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SeldeTec.HtmlBuilder.Email
{
	public sealed class EmailBuilder
	{
		public EmailBuilder( Stream masterReader, Stream templateReader )
		{
			if( masterReader == null )
				throw new ArgumentNullException( "masterReader" );
			if( templateReader == null )
				throw new ArgumentNullException( "templateReader" );

			string html;
			using( StreamReader streamReader = new StreamReader( masterReader ) )
				html = streamReader.ReadToEnd();

			_templateDoc = new System.Xml.XmlDocument();
			_templateDoc.XmlResolver = null;
			_templateDoc.Load( templateReader );
			string bodyHtml = _templateDoc.SelectSingleNode( "/email/body" ).InnerText;

			// Doubling braces keeps the master's own braces literal, while the body inserted
			// afterwards keeps its slots: "a{b}" plus the body "Hi {0}" formats to "a{b}Hi Bob".
			html = html.Replace( "{", "{{" );
			html = html.Replace( "}", "}}" );
			_html = html.Replace( "<!-- TEMPLATE -->", bodyHtml );
			foreach( System.Xml.XmlNode xmlNode in _templateDoc.SelectNodes( "/email/replacements/replacement" ) )
			{
				string key = xmlNode.Attributes[ "key" ].Value;
				int index = int.Parse( xmlNode.Attributes[ "position" ].Value );
				_replacements.Add( key, index );
			}
		}

		public string Build( Dictionary<string, string> mapKeyToContent )
		{
			// Positions must lie in 0..count-1, and every key needs an entry in the map, or this
			// throws.
			object[] array = new string[ _replacements.Count ];
			foreach( KeyValuePair<string, int> kvp in _replacements )
			{
				string content = mapKeyToContent[ kvp.Key ];
				array[ kvp.Value ] = content;
			}
			string html = string.Format( _html, array );
			return html;
		}

		#region Members
		private string _html;
		private System.Xml.XmlDocument _templateDoc;
		private Dictionary<string, int> _replacements = new Dictionary<string, int>();
		#endregion
	}
}
