namespace SeldeTec.Evaluator.Tokens
{
	/// <summary>
	/// Represents an operator.
	/// </summary>
	public abstract class OperatorToken : Token
	{
		/// <summary>
		/// The positions stay at -1.
		/// </summary>
		protected OperatorToken ()
		{
		}

		/// <summary>
		/// Precedence numbers run from 0, for brackets, to 13, for '?' and ':'.
		/// </summary>
		protected OperatorToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		/// <summary>
		/// Represents the operator's position in the order of precedence. Lowest
		/// number means highest precedence.
		/// </summary>
		public abstract int Precedence { get; }
	}
}
