/*
 * The unary '!' operator, made by OperatorState when '!' stands alone; a following '=' yields
 * NotEqualityToken instead. Precedence 1, as for '.' and 'new'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Unary
{
	/// <summary>
	/// Represents a '!' operator.
	/// </summary>
	public sealed class NotToken : UnaryOperatorToken
	{
		public NotToken ()
		{
		}

		public NotToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "!";
			}
		}

		public override int Precedence
		{
			get
			{
				return 1;
			}
		}
	}
}
