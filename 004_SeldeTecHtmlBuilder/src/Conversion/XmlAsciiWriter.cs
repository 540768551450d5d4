/*
 * Writes XML as pure ASCII: WriteString turns each character above 0x7F into a decimal character
 * reference and escapes markup characters itself. Element names are kept on a stack so that
 * WriteEndElement can use the short form only for XHtmlConverter's single tags and a full end tag,
 * such as "<div></div>", for every other element.
 */
#region Using
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
#endregion

namespace SeldeTec.HtmlBuilder.Conversion
{
	#region XmlAsciiWriter Class
	public class XmlAsciiWriter : XmlTextWriter
	{
		public XmlAsciiWriter( TextWriter tw )
			: base( tw )
		{
		}

		public override void WriteStartElement( string prefix, string localName, string ns )
		{
			_elements.Push( localName );
			base.WriteStartElement( prefix, localName, ns );
		}

		public override void WriteFullEndElement()
		{
			base.WriteFullEndElement();
			_elements.Pop();
		}

		public override void WriteEndElement()
		{
			string element = _elements.Peek();
			if( XHtmlConverter.IsSingleTag( element ) )
				base.WriteEndElement();
			else
				base.WriteFullEndElement();
			_elements.Pop();
		}

		public override void WriteString( string text )
		{
			StringBuilder text2 = new StringBuilder();
			for( int i = 0; i < text.Length; i++ )
				if( text[ i ] > 0x7f )
				{
					// Example: 'é' (233) is written as "&#0233;"; a surrogate pair is one reference.
					string cc = string.Format( "&#{0:0000};", char.IsSurrogatePair( text, i ) ? char.ConvertToUtf32( text, i++ ) : (int) text[ i ] );
					text2.Append( cc );
				}
				else
					switch( text[ i ] )
					{
						case '<':
							text2.Append( "&lt;" );
							break;
						case '>':
							text2.Append( "&gt;" );
							break;
						case '&':
							text2.Append( "&amp;" );
							break;
						case '"':
							text2.Append( "&quot;" );
							break;
						default:
							text2.Append( text[ i ] );
							break;
					}
			// WriteRaw skips the base escaping, so the markup characters are escaped above.
			base.WriteRaw( text2.ToString() );
		}

		private Stack<string> _elements = new Stack<string>();
	}
	#endregion
}
