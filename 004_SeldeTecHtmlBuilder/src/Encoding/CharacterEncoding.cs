/*
 * Pairs one piece of Unicode text with its HTML encoding; both are required, fixed at construction
 * and readable only.
 */
#region Using
using System;
using System.Text;
#endregion
namespace SeldeTec.HtmlBuilder.Encoding
{
	public sealed class CharacterEncoding
	{
		#region Constructor
		public CharacterEncoding( string unicodeText, string htmlEncoding )
		{
			if( unicodeText == null )
				throw new ArgumentNullException( "unicodeText" );
			if( htmlEncoding == null )
				throw new ArgumentNullException( "htmlEncoding" );

			this._unicodeText = unicodeText;
			this._htmlEncoding = htmlEncoding;
		}
		#endregion

		#region Properties

		#region UnicodeText
		/// <summary>
		/// Both converters substitute this text when an entity name resolves to this entry.
		/// </summary>
		public string UnicodeText
		{
			get { return _unicodeText; }
		}
		#endregion

		#region HtmlEncoding
		public string HtmlEncoding
		{
			get { return _htmlEncoding; }
		}
		#endregion

		#endregion

		#region Members
		private string _unicodeText;
		private string _htmlEncoding;
		#endregion
	}
}
