/*
 * Base for two-operand operators with no members beyond OperatorToken's constructors; plus, minus,
 * equality and logical tokens derive from it.
 */
namespace SeldeTec.Evaluator.Tokens.Operators
{
	/// <summary>
	/// Represents a binary operator.
	/// </summary>
	public abstract class BinaryOperatorToken : OperatorToken
	{
		protected BinaryOperatorToken ()
		{
		}

		protected BinaryOperatorToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}
	}
}
