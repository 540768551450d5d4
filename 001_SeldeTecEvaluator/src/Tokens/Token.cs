namespace SeldeTec.Evaluator.Tokens
{
	/// <summary>
	/// This is the base for all tokens. The positions are inclusive indexes into the scanned input.
	/// </summary>
	public abstract class Token
	{
		/// <summary>
		/// The start position in the input that this token is from.
		/// </summary>
		private int _startPosition;

		/// <summary>
		/// The ending position in the input that this token is from.
		/// </summary>
		private int _endPosition;

		/// <summary>
		/// Returns a description of the underlying token.
		/// </summary>
		public abstract string Description { get; }

		/// <summary>
		/// Standard constructor.
		/// </summary>
		protected Token ()
		{
			// -1 marks a token that was not taken from input.
			_startPosition = _endPosition = -1;
		}

		/// <summary>
		/// Variadic constructor.
		/// </summary>
		/// <param name="startPosition">The start position.</param>
		/// <param name="endPosition">The end position.</param>
		protected Token (int startPosition, int endPosition)
		{
			_startPosition = startPosition;
			_endPosition = endPosition;
		}

		/// <summary>
		/// The start position in the input string.
		/// </summary>
		public int StartPosition { get { return _startPosition; } }

		/// <summary>
		/// The end position in the input string.
		/// </summary>
		public int EndPosition { get { return _endPosition; } }

		/// <summary>
		/// Converts the token to a string.
		/// </summary>
		/// <returns>A string.</returns>
		public override string ToString ()
		{
			// ToString returns the description, so tokens read naturally when formatted into
			// messages.
			return Description;
		}
	}
}
