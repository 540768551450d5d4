#region Using
using System;
using System.Collections.Generic;
using System.Text;
#endregion
namespace SeldeTec.HtmlBuilder.Conversion
{
	#region PlainTextConverter Class
	#region Remarks
	/*
	The HTML 4.0 specification defines a large part of the Unicode character set that would be supported as numeric character references. This set of characters is defined as being sufficient for most European languages which use a Latin-style alphabet.
	
	Other Unicode characters which may not be defined as [HTML.UNICODE.ENTITY] may be used in addition, and will hopefully be supported by authoring tools and rendering software as appropriate. These characters would use the numeric entity format, and thus be represented as &#nnnn or &#xnnnn
	*/
	#endregion
	public class PlainTextConverter
	{
		public PlainTextConverter( XHtmlConverter xhtmlConverter )
		{
			_xhtmlConverter = xhtmlConverter;
		}

		/// <summary>
		/// Never throws: failures go to LogFailure and an exception yields an empty string.
		/// </summary>
		public string Apply( string input )
		{
			try
			{
				string output = string.Empty;
				if( !ApplyImpl( input, out output ) )
					LogFailure( null, input );
				return output;
			}
			catch( Exception e )
			{

				LogFailure( e, input );
				return string.Empty;
			}
		}

		/// <summary>
		/// Empty hook; subclasses may override to record conversion failures.
		/// </summary>
		protected virtual void LogFailure( Exception e, string input )
		{
		}

		#region ApplyImpl
		private bool ApplyImpl( string html, out string output )
		{
			if( html == null )
			{
				output = string.Empty;
				return true;
			}
			// The lock is static while the cache is per instance, so all converters serialise
			// against each other.
			lock( _lock )
			{
				// Results are cached by exact input HTML with no limit, so the cache grows with
				// each distinct input.
				if( !_mapHtmlToPlain.TryGetValue( html, out output ) )
				{
					System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
					System.Xml.XmlElement root = doc.CreateElement( "root" );
					doc.AppendChild( root );
					string xhtml = _xhtmlConverter.Apply( html );
					try
					{
						// Markup that still fails to parse is ignored, leaving the root empty and
						// producing empty text.
						root.InnerXml = xhtml;
					}
					catch {}
					XHtmlUtility.RemoveActiveElements( root );
					string text = root.InnerText;
					// Starting as true drops leading whitespace; every whitespace run collapses to
					// one space.
					bool foundWhiteSpace = true;
					StringBuilder sb = new StringBuilder();
					for( int i = 0; i < text.Length; i++ )
					{
						char c = text[ i ];
						if( Char.IsWhiteSpace( c ) )
						{
							if( !foundWhiteSpace )
							{
								sb.Append( " " );
								foundWhiteSpace = true;
							}
						}
						else if( c == '&' )
						{
							StringBuilder sb2 = new StringBuilder();
							bool foundCodepointTerminator = false;
							int j;
							for( j = i + 1; j < text.Length; j++ )
							{
								if( text[ j ] == ';' )
								{
									foundCodepointTerminator = true;
									break;
								}
								if( text[ j ] == '&' )
								{
									foundCodepointTerminator = false;
									break;
								}
								sb2.Append( text[ j ] );
							}
							// Skips the entity name and its ';' if present; an entity ended by
							// another '&' leaves that '&' to be read next.
							i += sb2.Length + ( foundCodepointTerminator ? 1 : 0 );
							Encoding.CharacterEncoding encoding = Encoding.CharacterEncodings.Instance.GetEncoding( sb2.ToString() );
							if( sb2.Length == 0 )
								sb.Append( "&" );
							else if( sb2.Length > 0 && sb2[ 0 ] == '#' )
							{
								try
								{
									int c2;
									// "#x41" or "#65" both give 'A'; an unparsable number is
									// dropped silently.
									if( sb2.Length > 1 && ( sb2[ 1 ] == 'x' || sb2[ 1 ] == 'X' ) )
										c2 = int.Parse( sb2.ToString().Substring( 2 ), System.Globalization.NumberStyles.HexNumber );
									else
										c2 = int.Parse( sb2.ToString().Substring( 1 ) );
									sb.Append( char.ConvertFromUtf32( c2 ) );
								}
								catch {}
							}
							else
							{
								if( encoding != null )
									sb.Append( encoding.UnicodeText );
								else
								{
									// Can't do anything
									sb.Append( "&" );
									sb.Append( sb2 );
									if( foundCodepointTerminator )
										sb.Append( ";" );
								}
							}
							foundWhiteSpace = false;
						}
						else
						{
							sb.Append( c );
							foundWhiteSpace = false;
						}
					}
					// Remapping runs after entity decoding so decoded characters are remapped too.
					for( int i = 0; i < sb.Length; i++ )
					{
						Encoding.CharacterRemapping remapping = Encoding.CharacterRemappings.Instance.GetRemapping( sb[ i ] );
						if( remapping != null )
							sb[ i ] = remapping.To;
					}
					output = sb.ToString();
					_mapHtmlToPlain.Add( html, output );
				}
			}
			return true;
		}
		#endregion

		#region Members
		private static object _lock = new object();
		private XHtmlConverter _xhtmlConverter;
		private Dictionary<string, string> _mapHtmlToPlain = new Dictionary<string, string>();
		#endregion
	}
	#endregion
}
