/*
 * Replaces control characters, then scans the HTML once, copying text and rebuilding each tag.
 * Closing tags unwind a stack of open elements; opening tags are split by ParseAttributes and
 * rewritten with cleaned lower-case names and quoted, de-duplicated attributes; directives and
 * processing instructions are dropped. Pending text is flushed through EmitText, which rewrites
 * entities and escapes stray markup. Elements still open at the end are closed, and the result is
 * kept only if it parses as XmlElement content; otherwise the escaped input is returned and Apply
 * reports the failure through LogFailure.
 */
#region Using
using System;
using System.Collections.Generic;
using System.Text;
#endregion

namespace SeldeTec.HtmlBuilder.Conversion
{
	#region Remarks
	// Quickly converts arbitrary HTML into a pseudo-xhtml format that can be parsed by an XmlDocument.
	#endregion
	public class XHtmlConverter
	{
		#region Constructor
		public XHtmlConverter()
		{
		}
		#endregion

		#region IsSingleTag
		/// <summary>
		/// Elements listed here are always self-closed by the converter and written in short end
		/// form by XmlAsciiWriter; the match is case-sensitive, so the converter passes lower-case
		/// names.
		/// </summary>
		public static bool IsSingleTag( string element )
		{
			switch( element )
			{
				case "img":
				case "br":
				case "meta":
				case "link":
					return true;
			}
			return false;
		}
		#endregion

		#region Apply
		/// <summary>
		/// Any exception is logged and yields an empty string, while a failed validation yields the
		/// escaped input instead.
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
		#endregion

		/// <summary>
		/// Empty hook for subclasses; e is null when the result failed the XML check rather than
		/// throwing.
		/// </summary>
		protected virtual void LogFailure( Exception e, string input )
		{
		}

		#region ApplyImpl
		private static bool ApplyImpl( string rawInput, out string output )
		{
			StringBuilder input = new StringBuilder( rawInput );
			// A NUL anywhere returns an empty string as a success, so nothing is logged; other
			// control characters such as tab become spaces, while CR and LF are kept.
			for( int i = 0; i < input.Length; i++ )
				if( input[ i ] == 0 )
				{
					output = string.Empty;
					return true;
				}
				else if( input[ i ] < 0x20 )
					if( input[ i ] != '\r' && input[ i ] != '\n' )
						input[ i ] = ' ';
			string sinput = input.ToString();

			StringBuilder output2 = new StringBuilder();
			StringBuilder text = new StringBuilder();
			// Holds the names of elements that were opened and not yet closed, with the innermost
			// on top.
			Stack<string> stack = new Stack<string>();
			// Describes the text collected since the last tag; EmitText reads it and resets it on
			// each flush.
			TextContents textContents = TextContents.Nothing;
			for( int i = 0; i < sinput.Length; i++ )
			{
				switch( sinput[ i ] )
				{
					case '<':
						// Closing tag: the name is read up to '>' or the end of input, and the
						// loop's i++ then steps past the '>'.
						if( i + 1 < sinput.Length && sinput[ i + 1 ] == '/' )
						{
							EmitText( output2, ref text, ref textContents );
							i += 2;
							int start = i;
							while( i < sinput.Length )
							{
								if( sinput[ i ] == '>' )
									break;
								i++;
							}
							string element = FixName( sinput.Substring( start, i - start ).ToLowerInvariant().Trim(), false );
							// Closes every element above the match as well, e.g. "<b><i>x</b>"
							// becomes "<b><i>x</i></b>"; a closing tag for an element that is not
							// open is dropped.
							if( stack.Contains( element ) )
							{
								while( stack.Count > 0 )
								{
									string element2 = stack.Pop();
									output2.Append( string.Format( "</{0}>", element2 ) );
									if( element == element2 )
										break;
								}
							}
						}
						else
						{
							EmitText( output2, ref text, ref textContents );
							i++;
							if( i >= sinput.Length )
								break;
							int start = i;
							int depth = 1;
							bool seenRightBracket = false;
							bool seenText = false;
							bool earlyBail = false;
							// A '!' start counts nested brackets, so "<!DOCTYPE x [<!ENTITY y>]>"
							// ends only at its last '>' (depth 1, 2, 1, 0); other tags stop at the
							// first '<' or '>'.
							bool isCData = sinput[ i ] == '!';
							while( i < sinput.Length )
							{
								if( char.IsLetter( sinput[ i ] ) || sinput[ i ] == '!' || sinput[ i ] == '?' )
									seenText = true;
								if( sinput[ i ] == '<' )
								{
									if( !isCData )
										break;
									else
										depth++;
								}
								else if( sinput[ i ] == '>' )
								{
									seenRightBracket = true;
									if( !isCData )
										break;
									else
										depth--;
								}
								if( depth == 0 )
									break;
								// If the character after '<' is not a letter, '!' or '?', the '<'
								// is text: "1 < 2" gives "1 &lt; 2", and i-- lets the space be
								// read again.
								if( !seenText && !Char.IsLetter( sinput[ i ] ) )
								{
									earlyBail = true;
									break;
								}
								i++;
							}
							string rawText = sinput.Substring( start, i - start ).Trim();
							// No closing '>' or an empty "<>" is kept as escaped text rather than
							// markup; a '<' that ended the scan is read again as a new tag.
							if( !seenRightBracket || rawText.Length == 0 )
							{
								rawText = sinput.Substring( start, i - start );
								output2.Append( SimpleEncode( "<" + rawText ) );
								if( earlyBail || ( i < sinput.Length && sinput[ i ] == '<' ) )
									i--;
							}
							else
							{
								bool selfTerminate = false;

								// A trailing slash, as in "br/", marks the tag as self-closing and
								// is cut before the attributes are parsed.
								if( rawText[ rawText.Length - 1 ] == '/' )
								{
									selfTerminate = true;
									rawText = rawText.Substring( 0, rawText.Length - 1 );
								}
								List<Attribute> names = ParseAttributes( rawText );
								// Directives write nothing; this only moves i to their end. A
								// comment runs to "-->", so a '>' inside it does not end it, and
								// when no end marker exists the scan falls back to the next '>'.
								if( names.Count > 0 && names[ 0 ].Name.StartsWith( "!" ) )
								{
									bool caseDirective = rawText.StartsWith( "!--" );
									string quickDirective = caseDirective ? "-->" : ">";
									if( i < sinput.Length && sinput[ i ] == '>' )
										rawText += ">";
									if( !rawText.EndsWith( quickDirective ) )
									{
										int eodLoc = sinput.IndexOf( quickDirective, caseDirective ? start : i );
										if( eodLoc < 0 )
										{
											eodLoc = sinput.IndexOf( ">", i );
											if( eodLoc >= 0 )
												i = eodLoc;
										}
										else
											i = eodLoc + 2;
									}
								}
								else if( names.Count > 0 && names[ 0 ].Name.Length > 0 && names[ 0 ].Name[ 0 ] != '?' )
								{
									// The first parsed token is the element name; a name starting
									// with '?' matches neither branch and is dropped.
									string element = FixName( names[ 0 ].Name.ToLowerInvariant(), false );
									if( IsSingleTag( element ) )
										selfTerminate = true;
									// Only a p directly on top is closed, so "<p>a<p>b" becomes
									// "<p>a</p><p>b</p>".
									if( element == "p" && stack.Count > 0 && stack.Peek() == element )
									{
										while( stack.Count > 0 )
										{
											string element2 = stack.Pop();
											output2.Append( string.Format( "</{0}>", element2 ) );
											if( element == element2 )
												break;
										}
									}
									output2.Append( "<" );
									output2.Append( FixName( element, false ) );
									Dictionary<string, bool> skipLast = new Dictionary<string, bool>();
									// skip first attribute, that's just the element name!
									for( int j = 1; j < names.Count; j++ )
									{
										Attribute attribute = names[ j ];
										string name = attribute.Name;
										string value = attribute.Value;
										// The first occurrence of a name wins, xmlns is dropped
										// and invalid names are skipped: <a HREF="x" href="y"
										// xmlns="z"> becomes <a href="x">.
										if( attribute.IsValid() && name != "xmlns" && !skipLast.ContainsKey( name ) )
										{
											output2.Append( " " );
											output2.Append( name );
											output2.Append( "=\"" );
											StringBuilder valueSB = new StringBuilder();
											TextContents tempTextContents = TextContents.Nothing;
											valueSB.Append( value );
											// Attribute has already normalised the value; with the
											// flags at Nothing, EmitText here only reacts to CDATA
											// markers.
											EmitText( output2, ref valueSB, ref tempTextContents );
											output2.Append( "\"" );
											skipLast[ name ] = true;
										}
									}
									if( selfTerminate )
										output2.Append( " /" );
									else
										stack.Push( element );

									output2.Append( ">" );

									// The script body up to "</script>" (in any case) is escaped
									// with SimpleEncode and queued as text, so a<b becomes a&lt;b
									// before EmitText's entity pass.
									if( element == "script" )
									{
										int scriptEnd = sinput.IndexOf( "</script>", i, StringComparison.OrdinalIgnoreCase );
										if( scriptEnd > i )
										{
											string script = sinput.Substring( i + 1, scriptEnd - i - 1 );
											text.Append( SimpleEncode( script ) );
											textContents = TextContents.Ampersand;
											// This leaves i on the last body character, so the
											// next step reaches "</script>" and closes the
											// element.
											i += script.Length;
										}
									}
								}
							}
						}
						break;
					default:
						// Text accumulates until the next '<'; a '&' sets the flag that turns on
						// entity rewriting in EmitText.
						textContents |= TextContents.Text;
						if( sinput[ i ] == '&' )
							textContents |= TextContents.Ampersand;
						text.Append( sinput[ i ] );
						break;
				}
			}
			EmitText( output2, ref text, ref textContents );
			// Unclosed elements are closed innermost first, so the output stays properly nested.
			while( stack.Count > 0 )
			{
				string element2 = stack.Pop();
				output2.Append( string.Format( "</{0}>", element2 ) );
			}

			string routput = output2.ToString();
			try
			{
				System.Xml.XmlDocument xml = new System.Xml.XmlDocument();
				System.Xml.XmlElement root = xml.CreateElement( "root" );
				// Assigning InnerXml parses the result as element content and throws if it is not
				// well-formed.
				root.InnerXml = routput;
				output = routput;
				return true;
			}
			catch
			{
				// On failure the whole cleaned input becomes escaped text and the method returns
				// false.
				output = SimpleEncode( sinput );
				return false;
			}
		}

		/// <summary>
		/// Escapes only &lt;, &gt; and &amp;; quotes pass through unchanged.
		/// </summary>
		private static string SimpleEncode( string input )
		{
			StringBuilder input2 = new StringBuilder();
			foreach( char c in input )
				switch( c )
				{
					case '<':
						input2.Append( "&lt;" );
						break;
					case '>':
						input2.Append( "&gt;" );
						break;
					case '&':
						input2.Append( "&amp;" );
						break;
					default:
						input2.Append( c );
						break;
				}
			return input2.ToString();
		}

		/// <summary>
		/// Flushes the pending text into sb and then resets text and textContents, which is why
		/// both are passed by ref.
		/// </summary>
		private static void EmitText( StringBuilder sb, ref StringBuilder text, ref TextContents textContents )
		{
			string sText = text.ToString();
			// "]]>" without "<![CDATA[", or a start marker without an end, escapes the whole text;
			// when both are present the flags drop to Text, so the text is appended without the
			// entity pass.
			int cDataExceptionStart = sText.IndexOf( "<![CDATA[" );
			int cDataExceptionEnd = sText.IndexOf( "]]>" );
			if( cDataExceptionStart >= 0 || cDataExceptionEnd >= 0 )
			{
				if( cDataExceptionStart >= 0 )
				{
					if( cDataExceptionEnd < 0 )
					{
						sText = SimpleEncode( sText );
						text = new StringBuilder( sText );
					}
					else
						textContents = TextContents.Text;
				}
				else
				{
					sText = SimpleEncode( sText );
					text = new StringBuilder( sText );
				}
			}
			// Only the Ampersand bit changes the output; without it the text is copied as it is.
			if( ( textContents & TextContents.Ampersand ) != 0 )
			{
				StringBuilder text2 = new StringBuilder();
				for( int i = 0; i < text.Length; i++ )
				{
					char next = text[ i ];
					if( next == '&' )
					{
						StringBuilder rest = new StringBuilder();
						bool fixit = false;
						int j;
						for( j = i + 1; j < text.Length; j++ )
						{
							if( text[ j ] == ';' )
							{
								fixit = true;
								break;
							}
							if( text[ j ] == '&' )
							{
								fixit = false;
								break;
							}
							rest.Append( text[ j ] );
						}
						// Skips the collected name and its ';', so a following '&' starts on the
						// next step. In "a&b&c" the first name is "b", with no ';'.
						i += rest.Length + ( fixit ? 1 : 0 );

						Encoding.CharacterEncoding encoding = Encoding.CharacterEncodings.Instance.GetEncoding( rest.ToString() );
						// A bare '&' becomes "&amp;"; "&#x41;" is rewritten as decimal "&#65;"; a
						// non-numeric "&#...;" is escaped.
						if( rest.Length == 0 )
							text2.Append( "&amp;" );
						else if( rest.Length > 1 && rest[ 0 ] == '#' && fixit != false )
						{
							bool done = false;

							if( rest.Length > 2 )
							{
								if( rest[ 1 ] == 'X' || rest[ 1 ] == 'x' )
								{
									int iHex;
									if( int.TryParse( rest.ToString().Substring( 2 ), System.Globalization.NumberStyles.AllowHexSpecifier, null, out iHex ) )
									{
										done = true;
										text2.Append( "&#" );
										text2.Append( iHex.ToString() );
										text2.Append( ";" );
									}
								}
							}

							if( !done )
							{
								int d;
								if( int.TryParse( rest.ToString().Substring( 1 ), out d ) )
								{
									text2.Append( "&" );
									text2.Append( rest );
									text2.Append( ";" );
								}
								else
								{
									text2.Append( "&amp;" );
									text2.Append( rest );
									text2.Append( ";" );
								}
							}
						}
						else if( encoding != null )
							switch( encoding.UnicodeText )
							{
								case "<":
									text2.Append( "&lt;" );
									break;
								case ">":
									text2.Append( "&gt;" );
									break;
								case "&":
									text2.Append( "&amp;" );
									break;
								default:
									text2.Append( encoding.UnicodeText );
									break;
							}
						else
						{
							// An unknown name stays as literal text: "&b" becomes "&amp;b", with a
							// ';' only if one ended the name.
							text2.Append( "&amp;" );
							text2.Append( rest );
							if( fixit )
								text2.Append( ";" );
						}
					}
					else
						text2.Append( next );
				}
				sb.Append( text2 );
			}
			else
				sb.Append( text );
			text = new StringBuilder();
			textContents = TextContents.Nothing;
		}
		#endregion

		#region FixName
		/// <summary>
		/// Keeps letters, '!' and '?' only when allowSpecial is set, and digits except at the very
		/// first input position. Everything else is removed: "my-tag" becomes "mytag", "o:p"
		/// becomes "op" and "-1a" becomes "1a".
		/// </summary>
		private static string FixName( string name, bool allowSpecial )
		{
			StringBuilder output = new StringBuilder();
			bool first = true;
			foreach( char c in name )
			{
				bool keep = true;
				if( !char.IsLetter( c ) )
					if( allowSpecial && ( c == '!' || c == '?' ) )
					{
						// Allow
					}
					else if( first || !char.IsDigit( c ) )
						keep = false;
				if( keep )
					output.Append( c );
				first = false;
			}
			return output.ToString();
		}
		#endregion

		#region ParseAttributes
		/// <summary>
		/// A small state machine over the tag text; the first token is the element name. Example:
		/// `a href="x y" b=c` yields a, href=x y and b=c.
		/// </summary>
		private static List<Attribute> ParseAttributes( string input )
		{
			List<Attribute> output = new List<Attribute>();
			int pointStart = -1;
			int pointEquals = -1;
			int pointEnd = -1;
			AttributeState state = AttributeState.Unknown;
			char quoteType = '"';

			for( int i = 0; i < input.Length; i++ )
			{
				switch( state )
				{
					case AttributeState.Unknown:
						if( char.IsWhiteSpace( input[ i ] ) )
							break;
						pointStart = i;
						pointEnd = -1;
						pointEquals = -1;
						state = AttributeState.InPreAttribute;
						break;
					case AttributeState.InPreAttribute:
						if( input[ i ] == '=' && pointEquals == -1 )
						{
							pointEquals = i;
							state = AttributeState.InPostAttribute;
							break;
						}
						// Whitespace ends the element-name token, which is added without a
						// validity check.
						if( output.Count == 0 && char.IsWhiteSpace( input[ i ] ) )
						{
							state = AttributeState.Unknown;
							pointEnd = i;
							output.Add( new Attribute( input, pointStart, pointEquals, pointEnd ) );
							break;
						}
						// A bare word followed by another word is dropped; the new word starts here.
						if( !char.IsWhiteSpace( input[ i ] ) && char.IsWhiteSpace( input[ i - 1 ] ) )
							pointStart = i;
						break;
					case AttributeState.InPostAttribute:
						// A quote opens a quoted value; any other non-space character starts an
						// unquoted value and belongs to it.
						if( IsQuote( input[ i ] ) )
						{
							state = AttributeState.InQuote;
							quoteType = input[ i ];
							break;
						}
						else if( char.IsWhiteSpace( input[ i ] ) )
							break;
						state = AttributeState.InUnquoted;
						break;
					case AttributeState.InQuote:
						if( input[ i ] == quoteType )
						{
							state = AttributeState.Unknown;
							// pointEnd sits on the closing quote; Attribute strips the pair of
							// quotes.
							pointEnd = i;
							output.Add( new Attribute( input, pointStart, pointEquals, pointEnd ) );
							break;
						}
						break;
					case AttributeState.InUnquoted:
						if( char.IsWhiteSpace( input[ i ] ) )
						{
							state = AttributeState.Unknown;
							// The whitespace character is excluded from an unquoted value.
							pointEnd = i - 1;
							output.Add( new Attribute( input, pointStart, pointEquals, pointEnd ) );
							break;
						}
						break;
				}
			}
			// A token still open at the end is kept if valid; an unterminated quoted value is
			// dropped.
			if( state == AttributeState.InPreAttribute || state == AttributeState.InPostAttribute || state == AttributeState.InUnquoted )
			{
				pointEnd = input.Length - 1;
				Attribute attribute = new Attribute( input, pointStart, pointEquals, pointEnd );
				if( attribute.IsValid() )
					output.Add( attribute );
			}
			return output;
		}

		[System.Diagnostics.DebuggerDisplay("{Name}={Value}")]
		private sealed class Attribute
		{
			#region Constructor
			/// <summary>
			/// A name without '=' has an empty value; with '=', matching outer quotes are stripped
			/// and entities are normalised. Then '"' is removed, &lt; and &gt; become &amp;#60; and
			/// &amp;#62;, and control characters are dropped, so `1&lt;2` becomes 1&amp;#60;2.
			/// </summary>
			internal Attribute( string input, int pointStart, int pointEquals, int pointEnd )
			{
				if( pointEquals == -1 )
				{
					this.Name = input.Substring( pointStart, pointEnd - pointStart + 1 ).Trim().ToLowerInvariant();
					this.Value = string.Empty;
				}
				else
				{
					this.Name = input.Substring( pointStart, pointEquals - pointStart ).Trim();
					this.Value = input.Substring( pointEquals + 1, pointEnd - pointEquals );

					if( this.Value.Length > 0 )
					{
						char quotestart = this.Value[ 0 ];
						if( IsQuote( quotestart ) )
						{
							int quoteend = this.Value.Length - 1;
							if( this.Value[ quoteend ] == quotestart )
								this.Value = this.Value.Substring( 1, this.Value.Length - 2 );
						}
					}

					StringBuilder value2 = new StringBuilder();
					StringBuilder value1 = new StringBuilder( this.Value );
					TextContents textContents = TextContents.Ampersand;
					EmitText( value2, ref value1, ref textContents );
					this.Value = value2.ToString();

					value2 = new StringBuilder();
					foreach( char c in this.Value )
						switch( c )
						{
							case '"':
								break;
							case '<':
								value2.Append( "&#60;" );
								break;
							case '>':
								value2.Append( "&#62;" );
								break;
							default:
								if( c > (char) 0x1f )
									value2.Append( c );
								break;
						}
					this.Value = value2.ToString();
				}
				// Only a token at position 0, the element name, may keep '!' or '?'; names are cut
				// to 50 characters.
				this.Name = FixName( this.Name, pointStart == 0 ).ToLowerInvariant();
				if( this.Name.Length > 50 )
					this.Name = this.Name.Substring( 0, 50 );
			}
			#endregion

			#region IsValid
			/// <summary>
			/// A name must start with a letter; names starting with '!' or '?' and empty names are
			/// rejected.
			/// </summary>
			internal bool IsValid()
			{
				if( this.Name.Length == 0 )
					return false;
				if( !Char.IsLetter( this.Name[ 0 ] ) )
					return false;
				return true;
			}
			#endregion

			internal string Name;
			internal string Value;
		}

		private enum AttributeState : int
		{
			Unknown,
			InPreAttribute,
			InPostAttribute,
			InQuote,
			InUnquoted
		}
		#endregion

		#region IsQuote
		private static bool IsQuote( char c )
		{
			return c == '"' || c == '\'';
		}
		#endregion

		#region TextContents
		/// <summary>
		/// Text marks that the pending text holds non-markup characters; Ampersand marks that it
		/// holds a '&amp;'.
		/// </summary>
		[Flags]
		private enum TextContents : int
		{
			Nothing = 0,
			Text = 1,
			Ampersand = 2
		}
		#endregion
	}
}
