/*
 * The ':' of a conditional expression, made by OperatorState for a lone ':'. Since lower numbers
 * bind tighter, precedence 13 binds loosest here, level with '?'.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Conditional
{
	/// <summary>
	/// Represents the ':' operator in a '?:' expression.
	/// </summary>
	public sealed class ConditionalColonToken : OperatorToken
	{
		public ConditionalColonToken ()
		{
		}

		public ConditionalColonToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return ":";
			}
		}

		public override int Precedence
		{
			get
			{
				return 13;
			}
		}
	}
}
