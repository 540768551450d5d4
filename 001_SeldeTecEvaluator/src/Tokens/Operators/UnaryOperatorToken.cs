namespace SeldeTec.Evaluator.Tokens.Operators
{
	/// <summary>
	/// Represents an unary operator token.
	/// </summary>
	public abstract class UnaryOperatorToken : OperatorToken
	{
		/// <summary>
		/// NotToken is the only subclass shown.
		/// </summary>
		protected UnaryOperatorToken ()
		{
		}

		protected UnaryOperatorToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}
	}
}
