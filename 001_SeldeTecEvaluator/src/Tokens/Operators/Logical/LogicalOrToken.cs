/*
 * The '||' operator from OperatorState's two-character table; precedence 12 sits between '&&' at
 * 11 and the conditional '?:' at 13.
 */
namespace SeldeTec.Evaluator.Tokens.Operators.Logical
{
	/// <summary>
	/// Represents a '||' operator.
	/// </summary>
	public sealed class LogicalOrToken : BinaryOperatorToken
	{
		public LogicalOrToken (int startPosition, int endPosition)
			: base (startPosition, endPosition)
		{
		}

		public override string Description
		{
			get
			{
				return "||";
			}
		}

		public override int Precedence
		{
			get
			{
				return 12;
			}
		}
	}
}
