using System;

namespace SeldeTec.Evaluator.Tokens
{
	/// <summary>
	/// A token representing an identifier.
	/// </summary>
	public class IdentifierToken : Token
	{
		/// <summary>
		/// The identifier text.
		/// </summary>
		private string _identifier;

		#region Constructors

		/// <summary>
		/// An identifier built this way has no text and -1 positions, and Description falls back to
		/// a generic phrase.
		/// </summary>
		public IdentifierToken ()
		{
			_identifier = null;
		}

		public IdentifierToken (string identifier, int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
			// Identifiers made by the scanner always have text. Null is rejected here so that
			// Description can tell the two constructors apart.
			if (identifier == null) throw new ArgumentNullException ("identifier");
			_identifier = identifier;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The identifier referred to in the input.
		/// </summary>
		public string Identifier { get { return _identifier; } }

		/// <summary>
		/// The description.
		/// </summary>
		public override string Description
		{
			get
			{
				if (_identifier != null) return _identifier;
				return "an identifier";
			}
		}

		#endregion
	}
}
